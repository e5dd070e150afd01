// Does the host's part around the migration wizard in a console. A host shows MigrationWizardWindow
// with the view model as DataContext; WPF does not run here, so this runs the commands that the
// window runs on entering the device page and the issues page, and prints what the pages show.
using System;
using System.IO;
using System.Linq;
using Host;
using Vector.HardwareConfigurator.Migration;

namespace MigrationWizardExample
{
    /// <summary>
    /// Returns 1 without touching anything if the argument count is wrong or either path is
    /// missing; the tool file is then read whole into memory, and the folder goes to XlApiService,
    /// which here reads the folder's .vaset files instead of backing up attached devices.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2 || !File.Exists(args[0]) || !Directory.Exists(args[1]))
            {
                Console.WriteLine("Usage: MigrationWizardExample.exe <tool configuration .xml> <folder of backup .vaset files>");
                return 1;
            }

            var viewModel = new MigrationWizardViewModel(new MigrationService(new PluginApiService()), new XlApiService(args[1]), null,
                new MergeApplicationService(), File.ReadAllBytes(args[0]));

            // The reads below follow the commands, in the order the window enters its pages:
            // device page first, issues page second.
            viewModel.OnDevicePageCommand.Execute(null);
            foreach (var source in viewModel.DeviceSources)
            {
                Console.WriteLine(source.Source + ":");
                foreach (var device in source.Devices)
                {
                    // An x between the brackets marks a device whose IsSelected is true.
                    Console.WriteLine($"  [{(device.IsSelected ? "x" : " ")}] {device.DisplayName}, channels: {device.AppChannelsString}");
                }
            }

            Console.WriteLine("Channel mappings:");
            foreach (var mapping in viewModel.ChannelMappings)
            {
                // Each tool channel is printed with the DisplayName of each of its candidate
                // devices, joined with commas.
                Console.WriteLine($"  {mapping.AppChannel.ApplicationName} {mapping.AppChannel.ChannelNumber}: {string.Join(", ", mapping.DeviceCandidates.Select(d => d.DisplayName))}");
            }
            Console.WriteLine("Mapping allowed: " + viewModel.IsMappingAllowed);

            viewModel.OnIssuesPageCommand.Execute(null);
            Console.WriteLine("Issues:");
            foreach (var issue in viewModel.Issues)
            {
                Console.WriteLine($"  {issue.Severity}: {issue.ErrorText}");
            }

            Console.WriteLine("Merged devices:");
            // Each merged device is printed with its Ethernet networks, and each segment with its
            // type and the names of its ports.
            foreach (var device in viewModel.MergedConfigurations())
            {
                Console.WriteLine("  " + device.DisplayName);
                foreach (var network in device.HardwareConfig.AbstractEthernetConfigurations)
                {
                    Console.WriteLine("    " + network.NetworkName);
                    foreach (var segment in network.Segments)
                    {
                        Console.WriteLine($"      {segment.Name} ({segment.SegmentType}): {string.Join(", ", segment.Ports.Select(p => p.Name))}");
                    }
                }
            }
            // Exit code 0 after a full run, 1 for bad arguments.
            return 0;
        }
    }
}
