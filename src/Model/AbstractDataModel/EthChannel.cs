using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// The phy settings of one physical port. PortRef names the UniqueId of the Port that the
    /// channel serves; host and uplink channels have none.
    /// </summary>
    public class EthChannel
    {
        public string UniqueID { get; set; }
        public int PhysicalPortNumber { get; set; }
        public string PortRef { get; set; }
        public bool AdminMode { get; set; }
        public ConnectorType Connector { get; set; }
        public bool LegacyMode { get; set; }
        public SpeedType Speed { get; set; }
        public List<AutoNegotiationCapability> AutoNegotiationCapabilities { get; set; } = new List<AutoNegotiationCapability>();
        public BrClockType? MasterSlave { get; set; }
        public MDIType MdiMode { get; set; }
    }
}
