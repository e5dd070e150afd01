using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// Matches traffic of any of its ports.
    /// </summary>
    public class Or : FilterOperatorBase
    {
        public List<PortReference> Ports { get; set; } = new List<PortReference>();
    }
}
