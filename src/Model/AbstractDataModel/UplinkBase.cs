using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// A way out of the device for captured traffic, with the filter rules applied to it.
    /// </summary>
    public abstract class UplinkBase
    {
        public bool Enabled { get; set; }
        public bool SparePassFilter { get; set; }
        public List<And> Filters { get; set; } = new List<And>();

        /// <summary>
        /// The interface configuration whose Uplinks hold this uplink; set when it is added there.
        /// </summary>
        internal VectorInterfaceConfiguration InterfaceConfiguration { get; set; }
    }
}
