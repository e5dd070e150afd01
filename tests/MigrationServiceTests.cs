/*
 * Checks MigrationService end to end against the .vaset files under Data. Each test migrates a
 * file into MigrationDevice objects and compares their networks, segments, ports, channels,
 * uplinks, VLANs and PHY settings with expected text or values. The helpers at the bottom are
 * shared by every test. Migrate builds a fresh service and passes one path as both of its file
 * arguments. Segments and Channels reach into the device's configuration. Describe and Layout
 * flatten a device into compact strings, so one Assert.Equal covers a whole topology.
 * MigrationWizardViewModelTests imports these helpers statically, so changing their output affects
 * both test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Vector.HardwareConfigurator.Migration;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Xunit;

namespace MigrationWizard.Tests
{
    public class MigrationServiceTests
    {
        [Fact]
        public void Migrate_GivesTheDeviceOfTheFileInItsOperationMode()
        {
            // Single throws unless vt6306.vaset yields exactly one device.
            var device = new MigrationService(new PluginApiService()).Migrate(Path.Combine("Data", "vt6306.vaset")).Single();

            Assert.Equal("VT6306", device.HwName);
            Assert.Equal(4321, device.SerialNumber);
            Assert.Equal("Measurement", device.VasetOperationMode);
            var config = device.HardwareConfig;
            Assert.Equal(new[] { "Ethernet1", "Ethernet2", "Ethernet3", "Ethernet4" }, config.AbstractEthernetConfigurations.Select(n => n.NetworkName));
            // Eight segments Switch1 to Switch8 each hold one port with the same number, such as
            // "Switch3:Port3". Spread over four networks, that makes two segments per network.
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "Switch" + i + ":Port" + i),
                config.AbstractEthernetConfigurations.SelectMany(n => n.Segments).Select(s => s.Name + ":" + string.Join(",", s.Ports.Select(p => p.Name))));
            var channels = config.VectorInterfaceConfigurations.Single().EthernetConfiguration.EthChannels;
            // Ports 1 to 8 belong to the segments, and the ninth channel is the host channel
            // checked below.
            Assert.Equal(Enumerable.Range(1, 9), channels.Select(ch => ch.PhysicalPortNumber));
            // Channels 1 to 8 refer to the ports by UniqueId in segment order. The host channel
            // refers to no port, hence the appended null.
            Assert.Equal(config.AbstractEthernetConfigurations.SelectMany(n => n.Segments).SelectMany(s => s.Ports).Select(p => p.UniqueId).Append(null),
                channels.Select(ch => ch.PortRef));
            // Assert.IsType requires the only uplink to be exactly a VectorEthernetUplink, not a
            // subclass.
            var host = Assert.IsType<VectorEthernetUplink>(config.VectorInterfaceConfigurations.Single().Uplinks.Single());
            Assert.Equal(9, host.EthChannels.Single().PhysicalPortNumber);
        }

        [Fact]
        public void OperationModes_LayOutTheirPortsIntoNetworksAndSegments_FewerWhenStandalone()
        {
            // In Layout strings, commas keep ports in one segment and pipes split networks. all16
            // is therefore one network with one segment, and direct16 gives each of the 16 ports
            // its own network.
            const string all16 = "1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16";
            const string direct16 = "1|2|3|4|5|6|7|8|9|10|11|12|13|14|15|16";
            // One entry per device of layouts.vaset, in file order. The VN5610A has an empty or
            // null operation mode, which is why a space stands before its colon.
            Assert.Equal(new[]
            {
                "VT6306 Simulation: 1,2,3,4,5,6,7,8",
                "VT6306 Measurement: 1+2|3+4|5+6|7+8",
                "VT6306 Direct Connection: 1|2|3|4|5|6|7|8",
                "VT6306 Media Conversion: 1+2|3+4|5+7|6+8",
                "VN5640 Simulation: " + all16,
                "VN5640 Measurement: 1+2|3+4|5+6|7+8|9+10|11+12|13+14|15+16",
                "VN5640 Direct Connection: " + direct16,
                "VN5640 Media Conversion: 1+2|3+4|5+6|7+8|9+13|10+14|11+15|12+16",
                "VN5640 " + MigrationService.LEGACY_OPERATION_MODE + ": " + direct16,
                "VN5640 Media Conversion: 1+13|2+14|3+15|4+16|5+6|7+8|9+10|11+12",
                "VN5610A : 1|2"
            }, Migrate("layouts.vaset").Select(Layout));

            // Standalone migration keeps fewer ports from the same file. VT6306 Simulation stops
            // at 6 instead of 8, and VN5640 at 12 instead of 16. In Media Conversion whole pairs
            // are left out rather than split: VT6306 loses 3+4 but keeps 5+7 and 6+8.
            const string all12 = "1,2,3,4,5,6,7,8,9,10,11,12";
            const string direct12 = "1|2|3|4|5|6|7|8|9|10|11|12";
            Assert.Equal(new[]
            {
                "VT6306 Simulation: 1,2,3,4,5,6",
                "VT6306 Measurement: 1+2|3+4|5+6",
                "VT6306 Direct Connection: 1|2|3|4|5|6",
                "VT6306 Media Conversion: 1+2|5+7|6+8",
                "VN5640 Simulation: " + all12,
                "VN5640 Measurement: 1+2|3+4|5+6|7+8|9+10|11+12",
                "VN5640 Direct Connection: " + direct12,
                "VN5640 Media Conversion: 1+2|3+4|5+6|9+13|10+14|11+15",
                "VN5640 " + MigrationService.LEGACY_OPERATION_MODE + ": " + direct12,
                "VN5640 Media Conversion: 1+13|2+14|3+15|4+16|5+6|7+8",
                "VN5610A : 1|2"
            }, Migrate("layouts.vaset", true).Select(Layout));

            // Channels 7 and 8 are not migrated standalone; 12 is a monitor target, 9 the host.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 12, 9 }, Channels(Migrate("features.vaset", true)[1]).Select(ch => ch.PhysicalPortNumber));
        }

        [Fact]
        public void EachHardwareType_GetsItsHostChannelAndUplinks()
        {
            var devices = Migrate("layouts.vaset");

            // Only the first device of each hardware type is inspected. The Ethernet host uplink
            // prints as its channel (9, 16, 3), and other uplinks print by type name, so USBUplink
            // follows the host on VN5640 and VN5610A.
            Assert.Equal(new[] { "VT6306 Eth9", "VN5640 Eth16,USBUplink", "VN5610A Eth3,USBUplink" },
                devices.GroupBy(d => d.HwName).Select(g => g.Key + " " + string.Join(",", g.First().HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks
                    .Select(u => u is VectorEthernetUplink host ? "Eth" + host.EthChannels.Single().PhysicalPortNumber : u.GetType().Name))));
        }

        [Fact]
        public void Vn5610_SplitsItsSwitchesIntoTwoNetworks_UnlessBypassOnChannel1MergesThemIntoALink()
        {
            // The folder name 1234-5678 supplies the article number 1234 checked below and the
            // serial 5678 for the device that lacks one in the file.
            var devices = Migrate(Path.Combine("1234-5678", "Backupv2", "vn5610.vaset"));

            // Describe reads "segment(port numbers)[application channels]". Here each switch forms
            // its own network with one port and one channel.
            Assert.Equal("Ethernet1: Switch1(1)[Eth1] | Ethernet2: Switch2(2)[Eth2]", Describe(devices[0]));
            // In the second device both ports form the single segment Link1, which carries both
            // application channels.
            Assert.Equal("Ethernet1: Link1(1,2)[Eth3,Eth4]", Describe(devices[1]));
            // The serial number comes from the file's Device entry, else from the folder name.
            Assert.Equal(new[] { 5678, 42 }, devices.Select(d => d.SerialNumber));
            Assert.All(devices, d => Assert.Equal(1234, d.HardwareConfig.VectorInterfaceConfigurations.Single().ArticleNumber));
        }

        [Fact]
        public void SegmentBypass_MergesASwitchPairIntoALink_AndLinkTransparencyAppliesToSingleSegments()
        {
            var devices = Migrate("features.vaset");

            // Split and Take(3) keep only the first three networks of the description. Switch3 and
            // Switch4 share Ethernet2, but only Switch3 carries a channel.
            Assert.Equal("Ethernet1: Link1(1,2)[Eth1] | Ethernet2: Switch3(3)[Eth2] Switch4(4) | Ethernet3: Link3(5,6)[Eth3]",
                Describe(devices[0]).Split(new[] { " | " }, StringSplitOptions.None).Take(3).Aggregate((a, b) => a + " | " + b));
            // Link1 and Link3 both hold two ports, yet only Link3 is transparent.
            Assert.Equal(new[] { "Link3" }, Segments(devices[0]).Where(s => s.LinkTransparency).Select(s => s.Name));
            // In the second device the only transparent segment is the one named just Switch.
            Assert.Equal(new[] { "Switch" }, Segments(devices[1]).Where(s => s.LinkTransparency).Select(s => s.Name));
        }

        [Fact]
        public void ApplicationEntries_OfEthernetBecomeChannels_FromTheAppSettingsFile()
        {
            var service = new MigrationService(new PluginApiService());
            var vt6306 = Path.Combine("Data", "vt6306.vaset");

            var device = service.Migrate(vt6306).Single();
            // AppChannelsString is read after ApplicationName is set, because it depends on the
            // application name.
            device.ApplicationName = "Bench";
            Assert.Equal("Eth1, Eth2", device.AppChannelsString);

            // The second argument takes the application settings from vt6306.vaset, while the
            // devices come from layouts.vaset. The first device then serves only Eth1.
            device = service.Migrate(Path.Combine("Data", "layouts.vaset"), vt6306).First();
            device.ApplicationName = "Bench";
            Assert.Equal("Eth1", device.AppChannelsString);
        }

        [Fact]
        public void PhySettings_AreReadFromEachChannel()
        {
            // Channels without a PortRef, such as the host and the monitor target, are left out,
            // which leaves the eight port channels.
            var channels = Channels(Migrate("features.vaset")[1]).Where(ch => ch.PortRef != null);

            // Each line reads connector, legacy mode, speed, auto-negotiation capabilities,
            // master/slave and MDI mode. PadRight(1, '-') turns an empty capability list into "-",
            // and a null MasterSlave also prints "-".
            Assert.Equal(new[]
            {
                "TX False autoNeg - - AutoCrossing",
                "FX False autoNeg HalfAs10Full master1 MDI",
                "FTx True _10Full - master1 MDIX",
                "TX False autoNeg HalfAs100Full master2 AutoCrossing",
                "TX False _100Full - Slave AutoCrossing",
                "TX False autoNeg HalfAs1000Full - AutoCrossing",
                "TX False _1000Full - - AutoCrossing",
                "TX False _100Full - - AutoCrossing"
            }, channels.Select(ch => $"{ch.Connector} {ch.LegacyMode} {ch.Speed} {string.Join("+", ch.AutoNegotiationCapabilities).PadRight(1, '-')} {ch.MasterSlave?.ToString() ?? "-"} {ch.MdiMode}"));
            // AdminMode is true on every port channel.
            Assert.All(channels, ch => Assert.True(ch.AdminMode));
        }

        [Fact]
        public void MonitorPorts_BecomeMirrorUplinksWithTheirSourceFilter()
        {
            var device = Migrate("features.vaset")[1];
            var ports = Segments(device).SelectMany(s => s.Ports).ToList();

            var mirrors = device.HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.OfType<MirrorUplink>().ToList();
            // Mirror uplinks appear in the order of the monitor entries. The first targets a port,
            // the second a bare channel.
            Assert.Equal(2, mirrors.Count);
            // The mirror's EthChannelRef holds the UniqueId of the first segment port, not of a
            // channel.
            Assert.Equal(ports[0].UniqueId, mirrors[0].EthChannelRef);
            var filter = mirrors[0].Filters.Single();
            Assert.True(filter.PassFilter);
            // Sources are 0-based like the target; source 12 is no port and is dropped.
            Assert.Equal(new[] { ports[2].UniqueId, ports[3].UniqueId, ports[7].UniqueId }, ((Or)filter.FilterOperators.Single()).Ports.Select(p => p.PortRef));
            // The second mirror targets channel 12, which has no segment port behind it.
            var target = Channels(device).Single(ch => ch.UniqueID == mirrors[1].EthChannelRef);
            Assert.Equal(12, target.PhysicalPortNumber);
            Assert.Null(target.PortRef);
        }

        [Fact]
        public void Vlans_InSimulationMode_AreAssignedImplicitlyAndExplicitly()
        {
            var devices = Migrate("features.vaset");
            // In simulation mode device 1 has a single network with a single segment, so all of
            // its ports are here.
            var ports = Segments(devices[1]).Single().Ports;
            var vlans = devices[1].HardwareConfig.AbstractEthernetConfigurations.Single().VLANs;

            Assert.Equal(new[] { "Body_Net 10", "Diag 20" }, vlans.Select(v => v.Name + " " + v.VLANId));
            string body = vlans[0].UniqueId, diag = vlans[1].UniqueId;
            // Ports 1 and 2 join Body_Net, port 3 joins Diag and port 4 joins none.
            // SingleOrDefault would throw if a port had more than one membership.
            Assert.Equal(new[] { body, body, diag, null }, ports.Take(4).Select(p => p.VLANMemberships.SingleOrDefault()?.VLANRef));
            // Ingress VLAN and TPID cross over: port 1 maps to Diag with _88A8, port 2 to Body_Net
            // with DotQ, and ports 3 and 4 have no ingress configuration.
            Assert.Equal(new[] { diag + " _88A8", body + " DotQ", null, null },
                ports.Take(4).Select(p => p.IngressVLANConfiguration == null ? null : p.IngressVLANConfiguration.VLANRef + " " + p.IngressVLANConfiguration.DoubleTaggingTPID));
            // This is true only when EgressUntagCount is 1 and EgressUntag is set. Port 1 passes
            // and port 2 does not.
            Assert.Equal(new[] { true, false }, ports.Take(2).Select(p => p.EgressVLANConfiguration?.EgressUntagCount == 1 && p.EgressVLANConfiguration.EgressUntag));

            // Outside simulation mode the VLAN configuration is skipped.
            Assert.All(Segments(devices[2]).SelectMany(s => s.Ports), p => Assert.Null(p.IngressVLANConfiguration));
            Assert.All(devices[2].HardwareConfig.AbstractEthernetConfigurations, n => Assert.Empty(n.VLANs));
        }

        [Fact]
        public void Migrate_RefusesWrongPathsAndUnexpectedOperationModes()
        {
            var service = new MigrationService(new PluginApiService());
            var vaset = Path.Combine("Data", "vt6306.vaset");

            // A path without the .vaset extension is refused before any reading.
            Assert.Throws<ArgumentException>(() => service.Migrate(Path.Combine("Data", "vt6306.xml")));
            // The second argument is refused for a .txt file.
            Assert.Throws<ArgumentException>(() => service.Migrate(vaset, "settings.txt"));
            Assert.Throws<ArgumentException>(() => service.Migrate(Path.Combine("Data", "missing.vaset")));
            // Two inline settings: one sets OperationMode 7, the other has no GlobalConfig and so
            // no mode at all.
            const string vt6306Mode7 = "<S><DeviceConfig><Hwtype>4</Hwtype><Hwindex>1</Hwindex><GlobalConfig><OperationMode>7</OperationMode></GlobalConfig><ChannelConfig/></DeviceConfig></S>";
            const string vn5640WithoutMode = "<S><DeviceConfig><Hwtype>3</Hwtype><Hwindex>1</Hwindex><ChannelConfig/></DeviceConfig></S>";
            foreach (var text in new[] { vt6306Mode7, vn5640WithoutMode })
            {
                // ToList forces the lazy migration so the exception is raised inside
                // Assert.Throws. Throws<Exception> demands exactly Exception, not a subtype.
                Assert.Equal("Unexpected operation mode", Assert.Throws<Exception>(() => service.MigrateFromFullText(text, text, false).ToList()).Message);
            }
        }

        internal static List<MigrationDevice> Migrate(string file, bool isStandalone = false)
        {
            var path = Path.Combine("Data", file);
            // The same path serves as both file arguments, so a device's application channels come
            // from its own file.
            return new MigrationService(new PluginApiService()).Migrate(path, path, isStandalone).ToList();
        }

        internal static IEnumerable<Segment> Segments(MigrationDevice device)
        {
            // Segments of all networks are flattened in network order, which is the order the
            // index-based asserts rely on.
            return device.HardwareConfig.AbstractEthernetConfigurations.SelectMany(n => n.Segments);
        }

        internal static List<EthChannel> Channels(MigrationDevice device)
        {
            // Single assumes exactly one interface configuration per device.
            return device.HardwareConfig.VectorInterfaceConfigurations.Single().EthernetConfiguration.EthChannels;
        }

        /// <summary>
        /// Each network's segments with their ports' numbers and application channels.
        /// </summary>
        internal static string Describe(MigrationDevice device)
        {
            // Substring(4) strips the "Port" prefix, so "Port15" becomes "15". Segments without
            // application channels get no brackets.
            return string.Join(" | ", device.HardwareConfig.AbstractEthernetConfigurations.Select(n => n.NetworkName + ": " + string.Join(" ", n.Segments.Select(s =>
                s.Name + "(" + string.Join(",", s.Ports.Select(p => p.Name.Substring(4))) + ")"
                + (s.ApplicationChannels.Any() ? "[" + string.Join(",", s.ApplicationChannels.Select(ch => ch.ChannelNumber)) + "]" : "")))));
        }

        /// <summary>
        /// Port numbers: segments joined by '+', networks by '|'.
        /// </summary>
        private static string Layout(MigrationDevice device)
        {
            // Like Describe, it strips the "Port" prefix, but it shows no segment names or
            // channels, only the nesting of ports.
            return device.HwName + " " + device.VasetOperationMode + ": " + string.Join("|", device.HardwareConfig.AbstractEthernetConfigurations
                .Select(n => string.Join("+", n.Segments.Select(s => string.Join(",", s.Ports.Select(p => p.Name.Substring(4)))))));
        }
    }
}
