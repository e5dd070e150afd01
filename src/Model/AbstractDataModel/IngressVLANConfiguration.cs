/*
 * Ingress VLAN settings a Port may hold; Port leaves this null unless set.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class IngressVLANConfiguration
    {
        public string VLANRef { get; set; }
        public TPIDType DoubleTaggingTPID { get; set; }
    }
}
