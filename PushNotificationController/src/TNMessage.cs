/*
 * A data contract for a feed message, with conversion to and from XML through
 * DataContractSerializer.
 */
using Dazzle.Logger;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace PushNotificationController
{
    /// <summary>
    /// Message that will be received from get feeds
    /// </summary>
    [DataContract]
    public class TNMessage
    {
        /// <summary>
        /// These members are not marked IsRequired, so each stays null when its element is absent
        /// from the input.
        /// </summary>
        [DataMember]
        public string ServiceID { get; set; }

        [DataMember]
        public string EventID { get; set; }


        [DataMember]
        public string Actionurl { get; set; }
        /// <summary>
        /// Create instance of TNMessage from XML string
        /// </summary>
        internal static TNMessage ToTNMessage(string Msg)
        {
            // The XML root must carry the contract name and namespace that ToXml writes, or
            // ReadObject throws.
            var ser = new DataContractSerializer(typeof(TNMessage));
            using (var sr = new StringReader(Msg))
            {
                {
                    using (var xr = new XmlTextReader(sr))
                    {
                        // A DOCTYPE in the input makes reading throw instead of processing a DTD.
                        xr.DtdProcessing = DtdProcessing.Prohibit;
                        return (TNMessage)ser.ReadObject(xr);
                    }
                }
            }
        }

        /// <summary>
        /// The output can be fed back to ToTNMessage to rebuild an equal message.
        /// </summary>
        public static string ToXml(TNMessage sfMsg)
        {
            var ser = new DataContractSerializer(typeof(TNMessage));
            using (var sw = new StringWriter())
            {
                using (var xw = new XmlTextWriter(sw))
                {
                    ser.WriteObject(xw, sfMsg);

                    return sw.GetStringBuilder().ToString();
                }
            }
        }

    }
}
