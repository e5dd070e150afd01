/*
 * Egress VLAN settings a Port may hold; Port leaves this null unless set.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class EgressVLANConfiguration
    {
        public bool EgressUntag { get; set; }
        public int EgressUntagCount { get; set; }
    }
}
