using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using obdaLor.Model.Common;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The data cores known to the Reader, kept in its settings as one XML text per source.
    /// </summary>
    public class DataCoreSources : ExObservableCollection<DataCoreSource>
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(DataCoreSource));

        public DataCoreSources()
        {
        }

        /// <summary>
        /// The sources of the texts that Serialize made; a null collection gives none.
        /// </summary>
        public DataCoreSources(StringCollection serializedSources)
        {
            if (serializedSources == null)
                return;
            foreach (string text in serializedSources)
            {
                using (StringReader reader = new StringReader(text))
                {
                    Add((DataCoreSource)_serializer.Deserialize(reader));
                }
            }
        }

        public StringCollection Serialize()
        {
            StringCollection texts = new StringCollection();
            foreach (DataCoreSource source in this)
            {
                using (StringWriter writer = new StringWriter())
                {
                    _serializer.Serialize(writer, source);
                    texts.Add(writer.ToString());
                }
            }
            return texts;
        }
    }
}
