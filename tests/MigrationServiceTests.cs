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
            var device = new MigrationService(new PluginApiService()).Migrate(Path.Combine("Data", "vt6306.vaset")).Single();

            Assert.Equal("VT6306", device.HwName);
            Assert.Equal(4321, device.SerialNumber);
            Assert.Equal("Measurement", device.VasetOperationMode);
            var config = device.HardwareConfig;
            Assert.Equal(new[] { "Ethernet1", "Ethernet2", "Ethernet3", "Ethernet4" }, config.AbstractEthernetConfigurations.Select(n => n.NetworkName));
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "Switch" + i + ":Port" + i),
                config.AbstractEthernetConfigurations.SelectMany(n => n.Segments).Select(s => s.Name + ":" + string.Join(",", s.Ports.Select(p => p.Name))));
            var channels = config.VectorInterfaceConfigurations.Single().EthernetConfiguration.EthChannels;
            Assert.Equal(Enumerable.Range(1, 9), channels.Select(ch => ch.PhysicalPortNumber));
            Assert.Equal(config.AbstractEthernetConfigurations.SelectMany(n => n.Segments).SelectMany(s => s.Ports).Select(p => p.UniqueId).Append(null),
                channels.Select(ch => ch.PortRef));
            var host = Assert.IsType<VectorEthernetUplink>(config.VectorInterfaceConfigurations.Single().Uplinks.Single());
            Assert.Equal(9, host.EthChannels.Single().PhysicalPortNumber);
        }
    }
}
