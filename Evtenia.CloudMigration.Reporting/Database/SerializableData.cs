/*
 * Holds three keyed totals dictionaries and round-trips them as DataContractSerializer XML.
 * Serialize writes the current instance into an in-memory string, and Deserialize turns such a
 * string back into a new instance, so the two calls are meant to be used as a pair.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Evtenia.CloudMigration.Reporting.Message;

namespace Evtenia.CloudMigration.Reporting.Database
{
    /// <summary>
    /// Serializable class used to store incremental feedback data.
    /// </summary>
    [DataContract]
    public class SerializableData
    {
        [DataMember] public IDictionary<string, ComputerTotal> BlockedReasons { get; set; }

        [DataMember] public IDictionary<string, ComputerTotal> MigrationFailures { get; set; }

        [DataMember] public IDictionary<string, EndpointsStatusTotalForOS> OperatingSystems { get; set; }

        /// <summary>
        /// Deserialize the given xml string into object.
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static SerializableData Deserialize(string xmlString)
        {
            var serializer = new DataContractSerializer(typeof(SerializableData));
            // ReadObject reads from a stream, so the text is first encoded into UTF-8 bytes in
            // memory.
            using (var xmlData = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
            {
                return (SerializableData)serializer.ReadObject(xmlData);
            }
        }

        /// <summary>
        /// Serialize the serializable object into a string.
        /// </summary>
        /// <returns>serialized string</returns>
        public string Serialize()
        {
            var serializer = new DataContractSerializer(typeof(SerializableData));
            string serializedString;
            using (var strWriter = new StringWriter())
            {
                using (var writer = new XmlTextWriter(strWriter))
                {
                    serializer.WriteObject(writer, this);
                    // Buffered XML is pushed into the StringWriter before its contents are read;
                    // reading first could return incomplete XML.
                    writer.Flush();
                    serializedString = strWriter.ToString();
                }
            }

            return serializedString;
        }
    }
}
