/*
 * A Port's membership in one VLAN, named by the string VLANRef.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class VLANMembership
    {
        public string VLANRef { get; set; }
    }
}
