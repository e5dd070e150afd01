/*
 * Holds a device's EthChannels, in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class EthernetConfiguration
    {
        public List<EthChannel> EthChannels { get; set; } = new List<EthChannel>();
    }
}
