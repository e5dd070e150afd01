using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// The configuration of one device. Each hardware type has a class of its own name.
    /// </summary>
    public abstract class VectorInterfaceConfiguration : ConfigurationBase
    {
        protected VectorInterfaceConfiguration()
        {
            Uplinks = new UplinkCollection(this);
        }

        public int HwIndex { get; set; }
        public int SerialNumber { get; set; }
        public int ArticleNumber { get; set; }
        public EthernetConfiguration EthernetConfiguration { get; set; } = new EthernetConfiguration();

        [XmlArrayItem(typeof(USBUplink))]
        [XmlArrayItem(typeof(MirrorUplink))]
        [XmlArrayItem(typeof(VectorEthernetUplink))]
        public Collection<UplinkBase> Uplinks { get; }

        /// <summary>
        /// Tells each uplink added which interface configuration holds it.
        /// </summary>
        private class UplinkCollection : Collection<UplinkBase>
        {
            private readonly VectorInterfaceConfiguration mOwner;

            public UplinkCollection(VectorInterfaceConfiguration owner)
            {
                mOwner = owner;
            }

            protected override void InsertItem(int index, UplinkBase item)
            {
                item.InterfaceConfiguration = mOwner;
                base.InsertItem(index, item);
            }
        }
    }
}
