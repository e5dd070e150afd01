/*
 * Tests MergeApplicationService.Merge, which takes a tool configuration and migrated devices and
 * returns merged devices with their issues. Devices come from .vaset files through Migrate of
 * MigrationServiceTests. Tool configurations come from Data/tool.xml or from the Tool helper,
 * which builds one network per segment. Merged networks are checked through the strings Describe
 * gives, issues by severity and text start, and channels and uplink filters directly. Two tests
 * compare XML written before and after Merge to show that Merge leaves the devices and the tool it
 * is handed unchanged.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Vector.HardwareConfigurator.Migration;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Plugins;
using Xunit;
using static MigrationWizard.Tests.MigrationServiceTests;

namespace MigrationWizard.Tests
{
    public class MergeApplicationServiceTests
    {
        [Fact]
        public void Merge_TakesTheToolNetworkIntoItsMatchedDeviceNetwork_AndLeavesTheDevicesHandedInAlone()
        {
            // XML snapshot of the handed-in device, compared with the device after Merge in the
            // last assertions.
            var devices = Migrate(Path.Combine("backups", "measurement.vaset"));
            var before = Xml(devices[0].HardwareConfig);
            // With false, elements of tool.xml that the model does not know are skipped instead of
            // throwing.
            var tool = Serialization.Deserialize(File.ReadAllBytes(Path.Combine("Data", "tool.xml")), false);

            // Single also asserts that one device handed in gives exactly one merged device.
            var merged = new MergeApplicationService().Merge(tool, devices).Single();

            // Switch15 and Switch16 of network 8 serve Eth1; the tool's ReverseActive bypass makes a link.
            Assert.Equal("Powertrain: Link8(15,16)[Eth1]", Describe(merged));
            var ports = Segments(merged).Single().Ports;
            // Each port is paired with the channel whose PortRef names it, and each channel's
            // connector, legacy mode, speed, capabilities joined by + and MasterSlave are joined
            // by spaces; the second channel has no capabilities and no MasterSlave, which leaves
            // two trailing spaces.
            Assert.Equal(new[] { "FX False _1000Full HalfAs100Full Slave", "TX True autoNeg  " },
                ports.Select(p => Channels(merged).Single(ch => ch.PortRef == p.UniqueId))
                    .Select(ch => $"{ch.Connector} {ch.LegacyMode} {ch.Speed} {string.Join("+", ch.AutoNegotiationCapabilities)} {ch.MasterSlave}"));
            // The device's one USB uplink must hold one rule that passes exactly the merged
            // segment's ports, in port order.
            var filter = merged.HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.OfType<USBUplink>().Single().Filters.Single();
            Assert.True(filter.PassFilter);
            Assert.Equal(ports.Select(p => p.UniqueId), filter.FilterOperators.OfType<Or>().Single().Ports.Select(p => p.PortRef));
            var issue = merged.Issues.Single();
            Assert.Equal(Severity.WARNING, issue.Severity);
            Assert.StartsWith("Due to changes to the filter concept", issue.ErrorText);
            // Port 16 is a data port, so the host uplink on port 16 and its channel are removed.
            Assert.Empty(merged.HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.OfType<VectorEthernetUplink>());
            // Only the channels of physical ports 15 and 16 remain, in that order.
            Assert.Equal(new[] { 15, 16 }, Channels(merged).Select(ch => ch.PhysicalPortNumber));

            Assert.Equal(before, Xml(devices[0].HardwareConfig));
            Assert.Empty(devices[0].Issues);
        }

        [Fact]
        public void Bypass_ForwardActiveSplitsALink_ReverseModesMergeASwitchPair()
        {
            // Only the first migrated device of features.vaset is used.
            var vn5640 = Migrate("features.vaset").Take(1).ToList();
            // Each Tool tuple becomes its own network, A for Eth1, B for Eth2, C for Eth3, with
            // the bypass mode given; the expected string shows Eth1's segment split into two
            // switches under ForwardActive, while ReverseAuto and No leave links.
            var merged = new MergeApplicationService().Merge(Tool(("Eth1", SegmentBypassMode.ForwardActive), ("Eth2", SegmentBypassMode.ReverseAuto), ("Eth3", SegmentBypassMode.No)), vn5640).Single();

            Assert.Equal("A: Switch1(1)[Eth1] Switch2(2) | B: Link2(3,4)[Eth2] | C: Link3(5,6)[Eth3]", Describe(merged));
            Assert.Empty(merged.Issues);

            // VN5610: a link splits into a second network; a link that stays is an error.
            var vn5610 = Migrate(Path.Combine("1234-5678", "Backupv2", "vn5610.vaset"));
            // ReverseActive on Eth1 keeps a link on the first device; ForwardActive on Eth3 and No
            // on Eth4 leave the second result as two switch networks.
            var merged5610 = new MergeApplicationService().Merge(Tool(("Eth1", SegmentBypassMode.ReverseActive), ("Eth3", SegmentBypassMode.ForwardActive), ("Eth4", SegmentBypassMode.No)), vn5610).ToList();

            Assert.Equal("A: Link(1,2)[Eth1,Eth2]", Describe(merged5610[0]));
            Assert.StartsWith("Error: VN5610(A) with active bypass", Assert.Single(merged5610[0].Issues, i => i.Severity == Severity.ERROR).ErrorText);
            Assert.Equal("B: Switch1(1)[Eth3] | C: Switch2(2)[Eth4]", Describe(merged5610[1]));
            Assert.Empty(merged5610[1].Issues);
            // The new network is kept when no tool segment serves its channel.
            Assert.Equal("A: Switch1(1)[Eth3] | Split: Switch2(2)[Eth4]",
                Describe(new MergeApplicationService().Merge(Tool(("Eth3", SegmentBypassMode.ForwardActive)), vn5610.Skip(1)).Single()));
        }

        [Fact]
        public void Merge_ReportsLegacyMode_TrimsTooManyPorts_AndWarnsOfExcessToolPorts()
        {
            var service = new MergeApplicationService();
            var tool = Tool(("Eth1", SegmentBypassMode.No));
            // No devices handed in give no merged devices.
            Assert.Empty(service.Merge(tool, new MigrationDevice[0]));

            // Neither serves the tool's channel, so all their ports stay until trimmed.
            var merged = service.Merge(tool, Migrate(Path.Combine("backups", "legacy.vaset")).Concat(Migrate("features.vaset").Skip(1).Take(1))).ToList();

            // merged[0] reports the legacy mode first, then the trimming of ports 13 to 16, which
            // leaves 12 segments.
            Assert.Equal(new[] { "ERROR", "WARNING" }, merged[0].Issues.Select(i => i.Severity.ToString()));
            Assert.StartsWith("Error: VN5640 in legacy mode", merged[0].Issues[0].ErrorText);
            Assert.StartsWith("Too many ports have been configured. Removing port(s) 13, 14, 15, 16.", merged[0].Issues[1].ErrorText);
            Assert.Equal(12, Segments(merged[0]).Count());
            // A segment of more than two ports makes it INFO.
            Assert.Equal(Severity.INFO, merged[1].Issues.Single().Severity);
            Assert.StartsWith("Too many ports have been configured. Removing port(s) 7, 8.", merged[1].Issues[0].ErrorText);
            // After ports 7 and 8 are trimmed, only physical ports 1 to 6 keep channels that name
            // a port.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Channels(merged[1]).Where(ch => ch.PortRef != null).Select(ch => ch.PhysicalPortNumber));
            // The channel of a monitor target that is no port stays for its mirror uplink.
            var mirror = merged[1].HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.OfType<MirrorUplink>().Last();
            // The last mirror uplink's target is the channel on physical port 12, which names no
            // port, so it is not trimmed.
            Assert.Equal(12, Channels(merged[1]).Single(ch => ch.UniqueID == mirror.EthChannelRef).PhysicalPortNumber);

            // The tool's only segment gets three ports, and a VN5640 in the tool serves ToolPort1;
            // measurement.vaset's device then has fewer ports than the tool configures, which
            // gives the single warning.
            tool.AbstractEthernetConfigurations.Single().Segments[0].Ports.AddRange(new[] { "ToolPort1", "ToolPort2", "ToolPort3" }.Select(id => new Port { UniqueId = id }));
            tool.Configurations.Add(new VN5640 { EthernetConfiguration = { EthChannels = { new EthChannel { PortRef = "ToolPort1" } } } });
            var excess = service.Merge(tool, Migrate(Path.Combine("backups", "measurement.vaset"))).Single();

            Assert.Equal(Severity.WARNING, excess.Issues.Single().Severity);
            Assert.StartsWith("The Contoso Tool Configuration describes more port configurations than ports on A.", excess.Issues[0].ErrorText);
        }

        [Fact]
        public void FilterRules_OfOneToolInterface_AreCopiedForEachMatchedDevice_AndAMissingHostUplinkIsNoDuplicate()
        {
            var measurement = Path.Combine("backups", "measurement.vaset");
            // The same backup is migrated twice, giving two independent devices.
            var devices = Migrate(measurement).Concat(Migrate(measurement)).ToList();
            // The second copy serves Eth3, which a second network on the same tool interface asks for.
            Segments(devices[1]).SelectMany(s => s.ApplicationChannels).Single(ac => ac.ChannelNumber == "Eth1").ChannelNumber = "Eth3";
            var tool = Serialization.Deserialize(File.ReadAllBytes(Path.Combine("Data", "tool.xml")), false);
            // A second network on the tool asks for Bench Eth3 on ToolPort2, so the renamed second
            // device matches it and not Powertrain.
            tool.Configurations.Add(new AbstractEthernetConfiguration
            {
                NetworkName = "Chassis",
                Segments = { new Segment { Ports = { new Port { UniqueId = "ToolPort2" } }, ApplicationChannels = { new ApplicationChannel { ApplicationName = "Bench", ChannelNumber = "Eth3" } } } }
            });
            var before = Xml(tool);

            var merged = new MergeApplicationService().Merge(tool, devices).ToList();

            // One merged device per network, in device order: the first gets Powertrain, the
            // second Chassis.
            Assert.Equal(new[] { "Powertrain", "Chassis" }, merged.Select(d => d.HardwareConfig.AbstractEthernetConfigurations.Single().NetworkName));
            // Each merged device gets its own copy of the filter rule, listing only its own ports.
            Assert.All(merged, d => Assert.Equal(Segments(d).SelectMany(s => s.Ports).Select(p => p.UniqueId),
                d.HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.OfType<USBUplink>().Single().Filters.Single().FilterOperators.OfType<Or>().Single().Ports.Select(p => p.PortRef)));
            // The tool, including the added Chassis network, must be unchanged by Merge.
            Assert.Equal(before, Xml(tool));

            // A VT6306 without an Ethernet uplink is given an empty one while its filters are merged.
            var vt6306 = Migrate("vt6306.vaset");
            // Removing every uplink leaves the VT6306 without a VectorEthernetUplink before Merge.
            vt6306[0].HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.Clear();
            var host = new MergeApplicationService().Merge(tool, vt6306).Single().HardwareConfig.VectorInterfaceConfigurations.Single().Uplinks.OfType<VectorEthernetUplink>().Single();
            // The added uplink names no channel, so EthChannels resolves to an empty list.
            Assert.Empty(host.EthChannels);
        }

        /// <summary>
        /// A tool configuration of one network a segment, named A, B, C..., each serving one channel.
        /// </summary>
        private static HardwareConfiguration Tool(params (string Channel, SegmentBypassMode Bypass)[] segments)
        {
            var tool = new HardwareConfiguration();
            // Network names come from the index: the third tuple, i = 2, gives 'A' + 2, which is
            // C. Segments get no ports, only the bypass mode and one Bench channel.
            tool.Configurations.AddRange(segments.Select((s, i) => new AbstractEthernetConfiguration
            {
                NetworkName = ((char)('A' + i)).ToString(),
                Segments = { new Segment { BypassMode = s.Bypass, ApplicationChannels = { new ApplicationChannel { ApplicationName = "Bench", ChannelNumber = s.Channel } } } }
            }));
            return tool;
        }

        /// <summary>
        /// Writes the configuration with a fresh XmlSerializer into a string, so two snapshots can
        /// be compared for equality as text.
        /// </summary>
        private static string Xml(HardwareConfiguration config)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(HardwareConfiguration)).Serialize(writer, config);
            return writer.ToString();
        }
    }
}
