/*
 * Drives MigrationWizardViewModel through its device page and issues page by executing its
 * commands. It uses real services over the Data folder and the channels of tool.xml. Each test
 * builds a view model on one backup folder and runs OnDevicePageCommand, which fills the device
 * sources and channel mappings. The test then selects or unselects devices and checks the mapping
 * flags, or runs OnIssuesPageCommand to inspect issues and merged configurations. Describe comes
 * from MigrationServiceTests through the static import.
 */
using System.IO;
using System.Linq;
using Host;
using Vector.HardwareConfigurator.Migration;
using Xunit;
using static MigrationWizard.Tests.MigrationServiceTests;

namespace MigrationWizard.Tests
{
    public class MigrationWizardViewModelTests
    {
        [Fact]
        public void DevicePage_SelectsTheOneDeviceServingTheToolChannels_AndIssuesPageMergesIt()
        {
            var viewModel = ViewModel("backups");

            // Device sources and channel mappings are read only after this command has run.
            viewModel.OnDevicePageCommand.Execute(null);

            var source = viewModel.DeviceSources.Single();
            Assert.Equal("Currently or previously attached devices", source.Source);
            Assert.Equal(new[] { "VN5640 (S/N Unknown) Direct Connection With TAP (legacy)", "VN5640 (001234) Measurement" }, source.Devices.Select(d => d.DisplayName));
            // Only the Measurement device is preselected, and both tool channels below map to it.
            Assert.Equal(new[] { false, true }, source.Devices.Select(d => d.IsSelected));
            Assert.Equal(new[] { "Eth1", "Eth2" }, viewModel.ChannelMappings.Select(m => m.AppChannel.ChannelNumber));
            Assert.All(viewModel.ChannelMappings, m => Assert.Same(source.Devices[1], m.Device));
            Assert.True(viewModel.IsMappingAllowed);

            viewModel.OnIssuesPageCommand.Execute(null);

            // One issue that is not an error sets HasIssues but leaves HasErrors false.
            Assert.StartsWith("VN5640 (001234) Measurement: Due to changes to the filter concept", viewModel.Issues.Single().ErrorText);
            Assert.True(viewModel.HasIssues);
            Assert.False(viewModel.HasErrors);
            // The merge yields one configuration, whose Powertrain network carries Eth1 on the
            // segment Link8.
            Assert.Equal("Powertrain: Link8(15,16)[Eth1]", Describe(viewModel.MergedConfigurations().Single()));
        }

        [Fact]
        public void HasErrors_WhenAMergedDeviceHasAnError()
        {
            var viewModel = ViewModel("backups");
            viewModel.OnDevicePageCommand.Execute(null);

            // Selecting the legacy device as well adds its error. The merge then returns one
            // configuration per selected device.
            viewModel.SelectDeviceCommand.Execute(viewModel.DeviceSources[0].Devices[0]);
            viewModel.OnIssuesPageCommand.Execute(null);

            Assert.True(viewModel.HasErrors);
            Assert.Contains(viewModel.Issues, i => i.ErrorText.StartsWith("VN5640 (S/N Unknown) Direct Connection With TAP (legacy): Error: VN5640 in legacy mode"));
            Assert.Equal(2, viewModel.MergedConfigurations().Count());
        }

        [Fact]
        public void TwoDevicesServingTheSameChannels_AreLeftForTheUserToSelect()
        {
            // Data holds a VN5640 (features.vaset) and a VT6306 (vt6306.vaset) that both serve Eth1 and Eth2.
            var viewModel = ViewModel(".");
            viewModel.OnDevicePageCommand.Execute(null);
            var devices = viewModel.DeviceSources.Single().Devices;
            var vn5640 = devices.Single(d => d.AppChannelsString == "Eth1, Eth2, Eth3");
            var vt6306 = devices.Single(d => d.HwName == "VT6306" && d.AppChannelsString == "Eth1, Eth2");

            // No device is preselected, so every mapping reports that it has no device.
            Assert.DoesNotContain(devices, d => d.IsSelected);
            Assert.False(viewModel.IsMappingAllowed);
            Assert.Equal("True False", Flags(viewModel));

            viewModel.SelectDeviceCommand.Execute(vn5640);
            Assert.True(viewModel.IsMappingAllowed);
            Assert.Equal("False False", Flags(viewModel));

            // With both devices selected, each mapping has too many devices and mapping is blocked
            // again.
            viewModel.SelectDeviceCommand.Execute(vt6306);
            Assert.False(viewModel.IsMappingAllowed);
            Assert.Equal("False True", Flags(viewModel));

            viewModel.UnselectDeviceCommand.Execute(vn5640);
            Assert.True(viewModel.IsMappingAllowed);
            Assert.Equal("False False", Flags(viewModel));
            // After vn5640 is unselected, every mapping points to the remaining vt6306.
            Assert.All(viewModel.ChannelMappings, m => Assert.Same(vt6306, m.Device));

            viewModel.UnselectDeviceCommand.Execute(vt6306);
            Assert.False(viewModel.IsMappingAllowed);
            Assert.Equal("True False", Flags(viewModel));
        }

        private static MigrationWizardViewModel ViewModel(string backupFolder)
        {
            // The backup folder is the only thing that varies between tests. The third constructor
            // argument is null in all of them.
            return new MigrationWizardViewModel(new MigrationService(new PluginApiService()), new XlApiService(Path.Combine("Data", backupFolder)), null,
                new MergeApplicationService(), File.ReadAllBytes(Path.Combine("Data", "tool.xml")));
        }

        /// <summary>
        /// HasNoDevice and HasTooManyDevices, the same for every mapping.
        /// </summary>
        private static string Flags(MigrationWizardViewModel viewModel)
        {
            // Distinct collapses identical flags to one "HasNoDevice HasTooManyDevices" entry.
            // Mappings that differ would show up joined by " | ".
            return string.Join(" | ", viewModel.ChannelMappings.Select(m => m.HasNoDevice + " " + m.HasTooManyDevices).Distinct());
        }
    }
}
