/*
 * Merges a tool configuration into converted device configurations and then trims each result to
 * what its hardware can hold. The public Merge deep-copies the devices and matches every tool
 * segment to a device network through the first application channel's name and number. Matched
 * networks are recorded in mUsedNetworks and receive the tool's bypass state, network name, PHY
 * settings and filters. Unmatched networks on devices with at least one match are emptied and
 * dropped. Each device then loses ports above its type's limit and a duplicate host uplink, and
 * dangling channel, port and filter references are removed.
 */
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Model.Utils;
using Vector.HardwareConfigurator.Plugins;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;


namespace Vector.HardwareConfigurator.Migration
{
    public class MergeApplicationService : IMergeApplicationService
    {
        /// <summary>
        /// Support hint appended to the error messages added to device issues.
        /// </summary>
        private const string SUPPORT_OR_KB_INFO = "Please refer to the Contoso Knowledge Base or contact the Contoso Support.";

        /// <summary>
        /// Networks per device that some tool segment was matched to; it is filled during one Merge
        /// call and read by RemoveAllUnusedNetworks, so calls to Merge on one instance must not
        /// overlap.
        /// </summary>
        private readonly Dictionary<MigrationDevice, List<AbstractEthernetConfiguration>> mUsedNetworks = new Dictionary<MigrationDevice, List<AbstractEthernetConfiguration>>();

        /// <summary>
        /// Port limit keyed by the runtime type name of a device's first interface configuration; a
        /// type not listed here has no limit in HasTooManyPorts.
        /// </summary>
        private readonly Dictionary<string, int> mHwTypeNameToMaxChannels = new Dictionary<string, int>{
            { "VN5640", 12 },
            { "VT6306", 6 }
        };

        /// <summary>
        /// The steps run in a fixed order: the private Merge fills mUsedNetworks before
        /// RemoveAllUnusedNetworks reads it, and ports are trimmed only after the network layout is
        /// final. Devices without any matched segment never enter mUsedNetworks, so they keep all
        /// of their networks.
        /// </summary>
        public IEnumerable<MigrationDevice> Merge(HardwareConfiguration vectorToolCfg, IEnumerable<MigrationDevice> convertedDevices)
        {
            mUsedNetworks.Clear();

            // Deep copies keep the caller's converted devices unchanged; every later step edits
            // only the copies.
            var result = convertedDevices.Select(d => d.DeepCopy()).ToList();
            Merge(result, vectorToolCfg);
            RemoveAllUnusedNetworks();
            MakeHardwareCompatible(result);
            return result;
        }

        private void MakeHardwareCompatible(IEnumerable<MigrationDevice> devices)
        {
            // Per device, ports are trimmed before the uplink check and the final cleanup, so both
            // see the reduced channel set.
            foreach (MigrationDevice device in devices)
            {
                ReducePorts(device);
                RemoveDuplicateHostUplink(device);

                CleanupSegmentReferences(device.HardwareConfig);
            }
        }

        private void RemoveDuplicateHostUplink(MigrationDevice device)
        {
            HardwareConfiguration mergedConfig = device.HardwareConfig;
            // Only the first interface configuration is examined, and First throws if the device
            // has none.
            VectorInterfaceConfiguration vnInterfaceCfg = mergedConfig.VectorInterfaceConfigurations.First();

            // This finds an Ethernet uplink whose first channel shares its physical port number
            // with another channel; an uplink without channels never matches. SingleOrDefault
            // throws if more than one uplink matches.
            var uplink = vnInterfaceCfg.Uplinks.OfType<VectorEthernetUplink>().SingleOrDefault(up => vnInterfaceCfg.EthernetConfiguration.EthChannels.Count(ch => ch.PhysicalPortNumber == up.EthChannels.FirstOrDefault()?.PhysicalPortNumber) > 1);
            if (uplink == null)
            {
                return;
            }
            vnInterfaceCfg.Uplinks.Remove(uplink);
        }

        /// <summary>
        /// Returns at once when the device type has no limit or is within it; otherwise it trims
        /// ports and records one issue listing them.
        /// </summary>
        private void ReducePorts(MigrationDevice device)
        {
            var hardwareConfiguration = device.HardwareConfig;
            if (!HasTooManyPorts(hardwareConfiguration))
            {
                return;
            }
            // INFO is used when some segment has more than two ports, otherwise WARNING.
            var severity = hardwareConfiguration.AbstractEthernetConfigurations.Any(a => a.Segments.Any(s => s.Ports.Count > 2)) ? Severity.INFO : Severity.WARNING;
            // Aggregate needs at least one element, which holds because HasTooManyPorts was true,
            // so TrimPorts removes at least one port. Example: 14 ports on a 12-port type removes
            // physical ports 16 and 15, sorted into "15, 16".
            string removedPorts = TrimPorts(hardwareConfiguration).OrderBy(i => i).Select(i => i.ToString()).Aggregate((a, b) => a + ", " + b);
            string message = string.Format("Too many ports have been configured. Removing port(s) {0}. " +
                                            "\n\nIn network based mode the VN5640 only supports 12 ports for analysis, simulation and test. " +
                                            "\nThese 12 ports can be freely chosen from the existing 16 ports. " +
                                            "\nHowever the complementary functions of the ports 13 - 16 (e.g. Mirroring or alternative Host connection) are also available " +
                                            "\nwhen using ports 1 - 12 for analysis, simulation and test purpose.", removedPorts);
            device.Issues.Add(new Plugins.Error(severity, message));
        }

        /// <summary>
        /// Only devices with a recorded network are visited; every other network of such a device
        /// has its segments cleared, and the cleanup then drops those now-empty networks.
        /// </summary>
        private void RemoveAllUnusedNetworks()
        {
            foreach (var device in mUsedNetworks.Keys)
            {
                var unused = device.HardwareConfig.AbstractEthernetConfigurations.Except(mUsedNetworks[device]);
                foreach (var network in unused)
                {
                    network.Segments.Clear();
                }

                CleanupSegmentReferences(device.HardwareConfig);
            }
        }

        /// <summary>
        /// Runs in three passes: Ethernet configurations without segments go first, then channels
        /// with no resolvable port and no uplink reference, and last the port references in Or
        /// filter operators that no longer resolve.
        /// </summary>
        private void CleanupSegmentReferences(HardwareConfiguration hardwareConfiguration)
        {
            hardwareConfiguration.Configurations.RemoveAll(c => {
                return c is AbstractEthernetConfiguration cfg && !cfg.Segments.Any();
            });

            foreach (var interfaceCfg in hardwareConfiguration.VectorInterfaceConfigurations)
            {
                interfaceCfg.EthernetConfiguration.EthChannels.RemoveAll(ch => {
                    // A channel is kept if it still has a port, or if an Ethernet or mirror uplink on
                    // the first interface configuration refers to it.
                    return (hardwareConfiguration.GetPortByRef(ch.PortRef) == null)
                           && (!hardwareConfiguration.VectorInterfaceConfigurations.First().Uplinks.Any(u =>
                               u is VectorEthernetUplink vnUplink && vnUplink.EthChannelRefs == ch.UniqueID
                               || u is MirrorUplink mirror && mirror.EthChannelRef == ch.UniqueID));
                });
                // Only Or operators are pruned, across all filters of every uplink of this
                // interface configuration.
                foreach (var orOperator in interfaceCfg.Uplinks.SelectMany(u => u.Filters).SelectMany(f => f.FilterOperators.OfType<Or>()))
                {
                    orOperator.Ports.RemoveAll(fp => hardwareConfiguration.GetPortByRef(fp.PortRef) == null);
                }
            }
        }

        /// <summary>
        /// Each tool segment is keyed by its first application channel; the first device holding a
        /// segment with the same application name and channel number receives that segment's
        /// settings. A tool segment with no application channels makes First throw.
        /// </summary>
        private void Merge(IEnumerable<MigrationDevice> relevantDevices, HardwareConfiguration vectorToolCfg)
        {
            var devicesList = relevantDevices.ToList();
            foreach (Segment vectorToolSegment in vectorToolCfg.AbstractEthernetConfigurations.SelectMany(a => a.Segments))
            {
                string appName = vectorToolSegment.ApplicationChannels.First().ApplicationName;
                string appChannelNumber = vectorToolSegment.ApplicationChannels.First().ChannelNumber;

                var device = devicesList.FirstOrDefault(d => 
                    d.HardwareConfig.AbstractEthernetConfigurations.Any(a => 
                    a.Segments.Any(s =>
                    s.ApplicationChannels.Any(ac =>
                        ac.ApplicationName == appName && ac.ChannelNumber == appChannelNumber))));
                // Legacy-mode devices take no settings here; CheckVn5640LegacyMode reports them
                // after the loop.
                if (device == null || device.IsLegacyOperationMode)
                {
                    // there is no matching network for this channel
                    continue;
                }

                // The network list is flattened in device order, so the first network with the key
                // lies in the same device found above.
                var matchingNetwork = devicesList.SelectMany(d => d.HardwareConfig.AbstractEthernetConfigurations).DefaultIfEmpty(null).First(
                    a => a.Segments.Any(
                        s => s.ApplicationChannels.Any(
                            ac => ac.ApplicationName == appName && ac.ChannelNumber == appChannelNumber)));

                if (matchingNetwork == null)
                {
                    // this should not happen
                    Console.WriteLine("No segment found with ApplicationName " + appName + " and ApplicationChannelNumber " + appChannelNumber + ".");
                    continue;
                }

                // Recorded before the bypass step, because SplitLinkVn5610 may add a second
                // network that must also stay.
                AddUsedNetwork(device, matchingNetwork);

                // Devices with IsVn5610 set switch bypass across networks; all others switch it
                // within the matched network.
                if (device.IsVn5610)
                {
                    MergeBypassVn5610(vectorToolSegment, device);
                }
                else
                {
                    MergeBypass(vectorToolSegment, matchingNetwork, device);
                }

                MergeNetworkName(vectorToolCfg, vectorToolSegment, matchingNetwork);
                MergePhySettings(vectorToolCfg, device, vectorToolSegment, matchingNetwork);
                MergeFilterRules(vectorToolCfg, device, vectorToolSegment, matchingNetwork);
            }

            // Checks run once all tool segments are merged, so they see each device's final bypass
            // layout.
            foreach (var device in devicesList)
            {
                CheckVn5610Bypass(device);
                CheckVn5640LegacyMode(device);
            }
        }

        #region Vn5610

        /// <summary>
        /// The current state is read from the first segment of the device's first network, not from
        /// the matched network. ForwardActive turns a link into two switches, ReverseActive and
        /// ReverseAuto join two switches into a link, and any other combination leaves the device
        /// unchanged; an unknown mode throws.
        /// </summary>
        private void MergeBypassVn5610(Segment vectorToolSegment, MigrationDevice device)
        {
            if (!device.IsVn5610)
            {
                return;
            }
            var isLink = device.HardwareConfig.AbstractEthernetConfigurations.First().Segments.First().SegmentType == SegmentEnumType.Link;
            switch (vectorToolSegment.BypassMode)
            {
                case SegmentBypassMode.No:
                    break;
                case SegmentBypassMode.ForwardActive:
                    if (!isLink)
                    {
                        break;
                    }
                    SplitLinkVn5610(device);
                    break;
                case SegmentBypassMode.ReverseActive:
                case SegmentBypassMode.ReverseAuto:
                    if (isLink)
                    {
                        break;
                    }
                    MergeSwitchesVn5610(device);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Needs a link with at least two ports: port 0 goes to Switch1 in the existing network and
        /// port 1 to Switch2 in a new network named "Split". Ports after the second are not carried
        /// over. The first application channel goes to Switch1, and a second one, if present, to
        /// Switch2.
        /// </summary>
        private void SplitLinkVn5610(MigrationDevice device)
        {
            var network = device.HardwareConfig.AbstractEthernetConfigurations.First();
            var network2 = new AbstractEthernetConfiguration { NetworkName = "Split" };
            device.HardwareConfig.Configurations.Add(network2);
            Segment link = network.Segments.First();
            var switch1 = new Segment { Name = "Switch1", SegmentType = SegmentEnumType.Switch };
            var switch2 = new Segment { Name = "Switch2", SegmentType = SegmentEnumType.Switch };
            var port1 = link.Ports[0];
            var port2 = link.Ports[1];
            switch1.Ports.Add(port1);
            switch2.Ports.Add(port2);

            switch1.ApplicationChannels.Add(link.ApplicationChannels.First());
            if (link.ApplicationChannels.Count > 1)
            {
                switch2.ApplicationChannels.Add(link.ApplicationChannels.ElementAt(1));
            }

            network.Segments.Clear();
            network.Segments.Add(switch1);
            network2.Segments.Add(switch2);
            // The new network counts as used, so it is kept even when no tool segment serves it.
            AddUsedNetwork(device, network2);
        }

        /// <summary>
        /// Needs at least two networks. The first segments of both are joined into one Link segment
        /// in the first network, ports and application channels in that order, and the second
        /// network is removed from the configuration.
        /// </summary>
        private void MergeSwitchesVn5610(MigrationDevice device)
        {
            var network1 = device.HardwareConfig.AbstractEthernetConfigurations.ElementAt(0);
            var network2 = device.HardwareConfig.AbstractEthernetConfigurations.ElementAt(1);
            var switch1 = network1.Segments.First();
            var switch2 = network2.Segments.First();
            var link = new Segment { Name = "Link", SegmentType = SegmentEnumType.Link };
            link.Ports.AddRange(switch1.Ports);
            link.Ports.AddRange(switch2.Ports);
            link.ApplicationChannels.AddRange(switch1.ApplicationChannels);
            link.ApplicationChannels.AddRange(switch2.ApplicationChannels);

            device.HardwareConfig.Configurations.Remove(network2);

            network1.Segments.Clear();
            network2.Segments.Clear();
            network1.Segments.Add(link);
        }
        #endregion

        #region Vn5640

        /// <summary>
        /// One segment means a link and two mean a switch pair; with more than two the network is
        /// left as it is.
        /// </summary>
        private void MergeBypass(Segment vectorToolSegment, AbstractEthernetConfiguration matchingNetwork, MigrationDevice device)
        {
            if (matchingNetwork.Segments.Count > 2)
            {
                // Bypass already active and not switchable
                return;
            }
            var isLink = matchingNetwork.Segments.Count == 1;
            switch (vectorToolSegment.BypassMode)
            {
                case SegmentBypassMode.No:
                    break;
                case SegmentBypassMode.ForwardActive:
                    if (!isLink)
                    {
                        break;
                    }
                    SplitLink(matchingNetwork, device);
                    break;
                case SegmentBypassMode.ReverseActive:
                case SegmentBypassMode.ReverseAuto:
                    if (isLink)
                    {
                        break;
                    }
                    MergeSwitches(matchingNetwork);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The link's number picks the switch names: LinkN becomes Switch(2N-1) and Switch(2N), so
        /// Link3 becomes Switch5 and Switch6. A name not starting with "Link" records an error and
        /// leaves the network unchanged; the text after "Link" must parse as an integer.
        /// </summary>
        private void SplitLink(AbstractEthernetConfiguration matchingNetwork, MigrationDevice device)
        {
            Segment link = matchingNetwork.Segments.First();
            if (!link.Name.StartsWith("Link"))
            {
                // This should not happen
                device.Issues.Add(new Plugins.Error(Severity.ERROR, string.Format("Error: VN5640 in legacy mode cannot be migrated. {0}", SUPPORT_OR_KB_INFO)));
                return;
            }
            int linkIndex = int.Parse(link.Name.Substring("Link".Length));
            var switch1 = new Segment { Name = String.Format("Switch{0}", linkIndex * 2 - 1), SegmentType = SegmentEnumType.Switch };
            var switch2 = new Segment { Name = String.Format("Switch{0}", linkIndex * 2), SegmentType = SegmentEnumType.Switch };
            var port1 = link.Ports[0];
            var port2 = link.Ports[1];
            switch1.Ports.Add(port1);
            switch2.Ports.Add(port2);

            // Port 0 and the first application channel go to the first switch; port 1 and a second
            // channel, if there is one, go to the second.
            switch1.ApplicationChannels.Add(link.ApplicationChannels.First());
                if (link.ApplicationChannels.Count > 1)
            {
                switch2.ApplicationChannels.Add(link.ApplicationChannels.ElementAt(1));
            }

            matchingNetwork.Segments.Clear();
            matchingNetwork.Segments.Add(switch1);
            matchingNetwork.Segments.Add(switch2);
        }

        /// <summary>
        /// The name of the first segment sets the link number by integer division: Switch5 gives
        /// (5+1)/2 = 3 and Switch6 gives (6+1)/2 = 3, so Link3 in both cases. Ports and application
        /// channels keep the order first switch, then second.
        /// </summary>
        private void MergeSwitches(AbstractEthernetConfiguration matchingNetwork)
        {
            Segment switch1 = matchingNetwork.Segments[0];
            Segment switch2 = matchingNetwork.Segments[1];

            int switchIndex = int.Parse(switch1.Name.Substring("Switch".Length));
            var link = new Segment { Name = String.Format("Link{0}", (switchIndex + 1) / 2), SegmentType = SegmentEnumType.Link };
            link.Ports.AddRange(switch1.Ports);
            link.Ports.AddRange(switch2.Ports);
            link.ApplicationChannels.AddRange(switch1.ApplicationChannels);
            link.ApplicationChannels.AddRange(switch2.ApplicationChannels);

            matchingNetwork.Segments.Clear();
            matchingNetwork.Segments.Add(link);
        }

        #endregion

        #region common

        private void CheckVn5640LegacyMode(MigrationDevice device)
        {
            // These devices were skipped in the merge loop, so their configuration is unchanged
            // apart from this error.
            if (device.IsLegacyOperationMode)
            {
                // This should not happen
                device.Issues.Add(new Plugins.Error(Severity.ERROR, string.Format("Error: VN5640 in legacy mode cannot be migrated. {0}", SUPPORT_OR_KB_INFO)));
            }
        }

        private void CheckVn5610Bypass(MigrationDevice device)
        {
            if (!device.IsVn5610)
            {
                return;
            }
            // A Link segment in the first network after merging means bypass is still active,
            // which this device type cannot carry over.
            var connections = device.HardwareConfig.AbstractEthernetConfigurations.First().Segments;
            if (connections.Any(s => s.SegmentType == SegmentEnumType.Link))
            {
                // This might not happen
                device.Issues.Add(new Plugins.Error(Severity.ERROR, string.Format("Error: VN5610(A) with active bypass cannot be migrated. {0}", SUPPORT_OR_KB_INFO)));
            }
        }

        private void MergeNetworkName(HardwareConfiguration vectorToolCfg, Segment vectorToolSegment, AbstractEthernetConfiguration matchingNetwork)
        {
            // The name comes from the tool network whose segments include this exact segment;
            // First throws if none does.
            matchingNetwork.NetworkName = vectorToolCfg.AbstractEthernetConfigurations.First(a => a.Segments.Any(s => s == vectorToolSegment)).NetworkName;
        }

        private void MergePhySettings(HardwareConfiguration vectorToolCfg, MigrationDevice device, Segment vectorToolSegment, AbstractEthernetConfiguration matchingNetwork)
        {
            HardwareConfiguration hwCfg = device.HardwareConfig;
            // Ports are paired by position: the i-th tool port with the i-th port across the
            // matched network's segments in segment order.
            var ports = matchingNetwork.Segments.SelectMany(s => s.Ports).ToList();
            for (int i = 0; i < vectorToolSegment.Ports.Count; i++)
            {
                Port vectorToolPort = vectorToolSegment.Ports[i];
                // When the tool has more ports than the network, one warning is recorded and the
                // remaining tool ports are skipped.
                if (ports.Count <= i)
                {
                    device.Issues.Add(new Plugins.Error(Severity.WARNING, "The Contoso Tool Configuration describes more port configurations than ports on " + matchingNetwork.NetworkName + ". Excess port configurations are ignored."));
                    return;
                }
                Port port = ports[i];

                EthChannel vectorToolChn = vectorToolCfg.GetEthChannelForPort(vectorToolPort);
                EthChannel channel = hwCfg.GetEthChannelForPort(port);
                // A pair with no channel on either side is skipped, and later pairs are still
                // handled.
                if (channel == null || vectorToolChn == null)
                {
                    continue;
                }

                channel.AutoNegotiationCapabilities = vectorToolChn.AutoNegotiationCapabilities;
                channel.Connector = vectorToolChn.Connector;
                channel.LegacyMode = vectorToolChn.LegacyMode;
                channel.MasterSlave = vectorToolChn.MasterSlave;
                channel.Speed = vectorToolChn.Speed;
            }
        }

        /// <summary>
        /// Works only when both the tool segment and the matched network have ports. The uplink
        /// type depends on IsVT6306: Ethernet uplinks for those devices, USB uplinks otherwise. A
        /// missing uplink is created on both sides, so the tool configuration can gain an empty
        /// uplink too.
        /// </summary>
        private void MergeFilterRules(HardwareConfiguration vectorToolCfg, MigrationDevice device, Segment vectorToolSegment, AbstractEthernetConfiguration matchingNetwork)
        {
            var ports = matchingNetwork.Segments.SelectMany(s => s.Ports).ToList();
            if (vectorToolSegment.Ports.Any() && ports.Any())
            {
                var vectorToolInterfaceCfg = GetInterfaceConfiguration(vectorToolCfg, vectorToolSegment);
                var interfaceCfg = GetInterfaceConfiguration(device.HardwareConfig, matchingNetwork.Segments.First());
                List<And> filters;
                if (device.IsVT6306)
                {
                    if (!vectorToolInterfaceCfg.Uplinks.OfType<VectorEthernetUplink>().Any())
                    {
                        vectorToolInterfaceCfg.Uplinks.Add(new VectorEthernetUplink());
                    }
                    if (!interfaceCfg.Uplinks.OfType<VectorEthernetUplink>().Any())
                    {
                        interfaceCfg.Uplinks.Add(new VectorEthernetUplink());
                    }
                    filters = CopyFilters(vectorToolInterfaceCfg.Uplinks.OfType<VectorEthernetUplink>().First().Filters);
                    // The device's uplink is given its own copy of the tool's filters, so the edits
                    // below change neither the tool configuration nor other merged networks.
                    interfaceCfg.Uplinks.OfType<VectorEthernetUplink>().First().Filters = filters;
                }
                else
                {
                    if (!vectorToolInterfaceCfg.Uplinks.OfType<USBUplink>().Any())
                    {
                        vectorToolInterfaceCfg.Uplinks.Add(new USBUplink());
                    }
                    if (!interfaceCfg.Uplinks.OfType<USBUplink>().Any())
                    {
                        interfaceCfg.Uplinks.Add(new USBUplink());
                    }
                    filters = CopyFilters(vectorToolInterfaceCfg.Uplinks.OfType<USBUplink>().First().Filters);
                    interfaceCfg.Uplinks.OfType<USBUplink>().First().Filters = filters;
                }

                // Every copied And is set to pass, and its first Or operator is pointed at all
                // ports of the matched network; an And without an Or makes First throw.
                foreach (And and in filters)
                {
                    and.PassFilter = true;
                    var or = and.FilterOperators.OfType<Or>().First();
                    or.Ports.Clear();
                    or.Ports.AddRange(ports.Select(p => new PortReference { PortRef = p.UniqueId }));
                }
                // The warning is recorded only when at least one filter was carried over.
                if (!filters.Any())
                {
                    return;
                }
                device.Issues.Add(new Plugins.Error(Severity.WARNING, "Due to changes to the filter concept the filters are migrated in a functionally disabled state. Additionally it is possible that the device configuration cannot be applied because the filter rules are too complex. Please refer to the help pages of the Contoso Ethernet Device Configurator to learn more about the filter concept."));
            }
        }

        /// <summary>
        /// Builds new And, Or and PortReference objects; operators other than Or are placed in the
        /// new list as the same instances.
        /// </summary>
        private static List<And> CopyFilters(IEnumerable<And> filters)
        {
            return filters.Select(and => new And
            {
                PassFilter = and.PassFilter,
                FilterOperators = and.FilterOperators.Select(op => op is Or orOperator
                    ? new Or { Ports = orOperator.Ports.Select(p => new PortReference { PortRef = p.PortRef }).ToList() }
                    : op).ToList()
            }).ToList();
        }

        /// <summary>
        /// Creates the device's list on first use; a network matched by several tool segments is
        /// added once per match.
        /// </summary>
        private void AddUsedNetwork(MigrationDevice device, AbstractEthernetConfiguration network)
        {
            if (!mUsedNetworks.ContainsKey(device))
            {
                mUsedNetworks.Add(device, new List<AbstractEthernetConfiguration>());
            }
            mUsedNetworks[device].Add(network);
        }

        private bool HasTooManyPorts(HardwareConfiguration hardwareConfiguration)
        {
            VectorInterfaceConfiguration vni = hardwareConfiguration.VectorInterfaceConfigurations.First();
            // Counts ports across all segments of all networks. Example: a type limited to 12 with
            // segments holding 8 and 5 ports gives 13 > 12, so true.
            return mHwTypeNameToMaxChannels.TryGetValue(vni.GetType().Name, out var maxChannelCount) && hardwareConfiguration.AbstractEthernetConfigurations.SelectMany(a => a.Segments).SelectMany(s => s.Ports).Count() > maxChannelCount;
        }

        // returns all removed (trimmed) ports
        private IEnumerable<int> TrimPorts(HardwareConfiguration hardwareConfiguration)
        {
            // Each pass removes the port whose channel has the highest physical port number and
            // records that number, until the count is within the limit. The cleanups afterwards
            // remove segments left without ports, networks left without segments, and references
            // to the removed ports.
            var trimmedPorts = new List<int>();
            while (HasTooManyPorts(hardwareConfiguration))
            {
                var segments = hardwareConfiguration.AbstractEthernetConfigurations.SelectMany(a => a.Segments).ToList();
                var highestPort = segments.SelectMany(s => s.Ports).OrderByDescending(p => hardwareConfiguration.GetEthChannelForPort(p).PhysicalPortNumber).First();
                var highestPortSegment = segments.First(s => s.Ports.Any(p => p == highestPort));
                highestPortSegment.Ports.Remove(highestPort);
                trimmedPorts.Add(hardwareConfiguration.GetEthChannelForPort(highestPort).PhysicalPortNumber);
            }

            CleanupEmptySegments(hardwareConfiguration);
            CleanupSegmentReferences(hardwareConfiguration);

            return trimmedPorts;
        }

        private void CleanupEmptySegments(HardwareConfiguration hardwareConfiguration)
        {
            // Segments without ports are removed here; networks left without segments are removed
            // afterwards by CleanupSegmentReferences.
            foreach (var network in hardwareConfiguration.AbstractEthernetConfigurations)
            {
                network.Segments.RemoveAll(s => s.Ports.Count == 0);
            }
        }

        private VectorInterfaceConfiguration GetInterfaceConfiguration(HardwareConfiguration hardwareConfiguration, Segment containedSegment)
        {
            // Finds the interface configuration owning the channel of the segment's first port, so
            // the segment must have at least one port; First throws when no configuration owns it.
            return hardwareConfiguration.VectorInterfaceConfigurations.First(v => v.EthernetConfiguration.EthChannels.Any(ch => ch == hardwareConfiguration.GetEthChannelForPort(containedSegment.Ports[0])));
        }

        #endregion
    }
}
