using System;
using System.Runtime.Serialization;

namespace obdaLor.Model.DataContract
{
    /// <summary>
    /// A mailing of the pricebook: the pages published together under one number.
    /// </summary>
    [DataContract]
    public class Mailing
    {
        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
