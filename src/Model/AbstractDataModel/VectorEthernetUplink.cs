using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class VectorEthernetUplink : UplinkBase
    {
        /// <summary>
        /// The UniqueIDs of the uplink's channels, separated by spaces.
        /// </summary>
        public string EthChannelRefs { get; set; }

        /// <summary>
        /// The channels that EthChannelRefs names, found in the interface configuration that holds
        /// this uplink.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<EthChannel> EthChannels
        {
            get
            {
                var channels = InterfaceConfiguration?.EthernetConfiguration?.EthChannels ?? new List<EthChannel>();
                return (EthChannelRefs ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .SelectMany(id => channels.Where(ch => ch.UniqueID == id))
                    .ToList();
            }
        }
    }
}
