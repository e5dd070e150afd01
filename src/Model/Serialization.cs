using System;
using System.IO;
using System.Xml.Serialization;
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Model
{
    public static class Serialization
    {
        /// <summary>
        /// The hardware configuration in an XML document as XmlSerializer writes it. With
        /// failOnUnknownNodes, an element or attribute that the model does not know is an error;
        /// otherwise it is skipped.
        /// </summary>
        public static HardwareConfiguration Deserialize(byte[] xmlDocument, bool failOnUnknownNodes)
        {
            var serializer = new XmlSerializer(typeof(HardwareConfiguration));
            if (failOnUnknownNodes)
            {
                serializer.UnknownNode += (sender, e) =>
                    throw new InvalidOperationException($"Unknown node '{e.Name}' at line {e.LineNumber}.");
            }

            using (var stream = new MemoryStream(xmlDocument))
            {
                return (HardwareConfiguration)serializer.Deserialize(stream);
            }
        }
    }
}
