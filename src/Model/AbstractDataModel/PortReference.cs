/*
 * Names one port by its UniqueId within an Or operator's Ports.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class PortReference
    {
        public string PortRef { get; set; }
    }
}
