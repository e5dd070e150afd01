/*
 * A VLAN listed in an AbstractEthernetConfiguration's VLANs; VLANId is a ushort.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class VLAN
    {
        public string Name { get; set; }
        public ushort VLANId { get; set; }
        public string UniqueId { get; set; }
    }
}
