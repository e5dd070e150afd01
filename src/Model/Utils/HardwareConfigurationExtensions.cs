using System.Linq;
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Model.Utils
{
    public static class HardwareConfigurationExtensions
    {
        /// <summary>
        /// The port with that UniqueId in any segment, else null.
        /// </summary>
        public static Port GetPortByRef(this HardwareConfiguration hardwareConfiguration, string portRef)
        {
            return hardwareConfiguration.AbstractEthernetConfigurations
                .SelectMany(a => a.Segments)
                .SelectMany(s => s.Ports)
                .FirstOrDefault(p => p.UniqueId == portRef);
        }

        /// <summary>
        /// The channel whose PortRef names the port, else null. It goes by the channel, so a port
        /// already taken out of its segment is still found.
        /// </summary>
        public static EthChannel GetEthChannelForPort(this HardwareConfiguration hardwareConfiguration, Port port)
        {
            return hardwareConfiguration.VectorInterfaceConfigurations
                .SelectMany(v => v.EthernetConfiguration.EthChannels)
                .FirstOrDefault(ch => ch.PortRef == port.UniqueId);
        }
    }
}
