/*
 * A port of a segment. Its UniqueId is what EthChannel.PortRef and GetPortByRef compare against,
 * by plain string equality, so ids must be unique across all networks.
 */
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class Port
    {
        public string Name { get; set; }
        public string UniqueId { get; set; }
        public List<VLANMembership> VLANMemberships { get; set; } = new List<VLANMembership>();
        public IngressVLANConfiguration IngressVLANConfiguration { get; set; }
        public EgressVLANConfiguration EgressVLANConfiguration { get; set; }
    }
}
