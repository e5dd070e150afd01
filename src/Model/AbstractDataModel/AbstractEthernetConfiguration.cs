using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// One Ethernet network of a device: its segments and the VLANs used on its ports.
    /// </summary>
    public class AbstractEthernetConfiguration : ConfigurationBase
    {
        public string NetworkName { get; set; }
        public List<Segment> Segments { get; set; } = new List<Segment>();
        public List<VLAN> VLANs { get; set; } = new List<VLAN>();
    }
}
