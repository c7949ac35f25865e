using System.Runtime.Serialization;

namespace obdaLor.Model.DataContract
{
    /// <summary>
    /// A page on which a searched keyword stands.
    /// </summary>
    [DataContract]
    public class KeywordSearchResult
    {
        [DataMember]
        public string Page { get; set; }

        [DataMember]
        public string Section { get; set; }

        [DataMember]
        public string Title { get; set; }
    }
}
