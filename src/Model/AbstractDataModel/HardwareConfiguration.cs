/*
 * Holds one configuration as a single Configurations list in which Ethernet networks and device
 * interface configurations sit side by side. The two XmlIgnore views filter that list by type on
 * each read, so they always show its current content and are never written to XML. DeepCopy gets
 * an independent object through an XML round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class HardwareConfiguration
    {
        /// <summary>
        /// XmlSerializer writes and reads only the item types named here; an item of any other
        /// ConfigurationBase subclass makes Serialize throw.
        /// </summary>
        [XmlArrayItem(typeof(AbstractEthernetConfiguration))]
        [XmlArrayItem(typeof(VN5610))]
        [XmlArrayItem(typeof(VN5610A))]
        [XmlArrayItem(typeof(VN5640))]
        [XmlArrayItem(typeof(VT6306))]
        public List<ConfigurationBase> Configurations { get; set; } = new List<ConfigurationBase>();

        [XmlIgnore]
        public IEnumerable<AbstractEthernetConfiguration> AbstractEthernetConfigurations => Configurations.OfType<AbstractEthernetConfiguration>();

        [XmlIgnore]
        public IEnumerable<VectorInterfaceConfiguration> VectorInterfaceConfigurations => Configurations.OfType<VectorInterfaceConfiguration>();

        /// <summary>
        /// An independent copy, written and read back as XML, so every id and ref stays as it was.
        /// </summary>
        public HardwareConfiguration DeepCopy()
        {
            var serializer = new XmlSerializer(typeof(HardwareConfiguration));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                // Without the rewind, Deserialize would start reading at the end of the written
                // XML and fail.
                stream.Position = 0;
                return (HardwareConfiguration)serializer.Deserialize(stream);
            }
        }
    }
}
