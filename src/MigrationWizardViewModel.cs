/*
 * Drives a migration wizard: it converts backed-up and user-imported settings files into candidate
 * devices, matches them against the application channels of a deserialized tool configuration, and
 * merges the chosen devices into a report of issues. The constructor starts a device backup and
 * records the time. Opening the device page waits out the rest of a one-second window, then
 * converts the backups, builds one channel mapping per application channel and tries to pick a
 * unique device set automatically. Selecting or unselecting devices updates the candidate lists on
 * the mappings and recomputes IsMappingAllowed. Showing the issues page reruns the merge, which
 * refills the issue list and the merged-device list that MergedConfigurations exposes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ActiproSoftware.Windows.Extensions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using System.Windows;
using Vector.HardwareConfigurator.ConfigurationCommon;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Plugins;

namespace Vector.HardwareConfigurator.Migration
{
    public class MigrationWizardViewModel : ViewModelBase
    {
        private const string SUPPORT_URL = "https://support.example/support/";
        private const string KNOWLEDGEBASE_URL = "https://kb.example/";

        /// <summary>
        /// True only when the selected devices cover every channel mapping exactly once;
        /// CheckMappingAllowed recomputes it.
        /// </summary>
        private bool mIsMappingAllowed;
        /// <summary>
        /// Lets InitDevicePage run its setup once, so returning to the device page keeps the
        /// existing selections and sources.
        /// </summary>
        private bool mIsDevicePageInitialized;
        /// <summary>
        /// Minimum time between construction and device-page setup, so the backup has this long
        /// before its contents are read.
        /// </summary>
        private static readonly TimeSpan BACKUP_V2_DEVICES_WAIT_TIME = TimeSpan.FromSeconds(1.0);
        /// <summary>
        /// Taken at the end of the constructor; WaitForBackup measures elapsed time from this
        /// point.
        /// </summary>
        private readonly DateTime mInitTime;

        private readonly IMigrationService mMigrationService;
        private readonly IXlApiService mXlApiService;
        private readonly IPersistencyService mPersistencyService;
        private readonly IMergeApplicationService mMergeApplicationService;

        /// <summary>
        /// Deserialized once from the XML bytes passed to the constructor; it supplies the channel
        /// mappings, ApplicationName and the merge input.
        /// </summary>
        private readonly HardwareConfiguration mVectorToolCfg;

        public ObservableCollection<Error> Issues
        {
            get { return mIssues; }
            set { Set(ref mIssues, value); }
        }

        public ObservableCollection<ChannelMapping> ChannelMappings
        {
            get { return mChannelMappings; }
            set { Set(ref mChannelMappings, value); }
        }

        public ObservableCollection<DeviceSource> DeviceSources
        {
            get { return mDeviceSources; }
            set { Set(ref mDeviceSources, value); }
        }

        public bool IsMappingAllowed
        {
            get { return mIsMappingAllowed; }
            set { Set(ref mIsMappingAllowed, value); }
        }

        /// <summary>
        /// Flattens every source, including ones imported later by browsing, into one device
        /// sequence that is evaluated anew on each use.
        /// </summary>
        private IEnumerable<MigrationDevice> AvailableDevices => DeviceSources
                                                                    .SelectMany(s => s.Devices);

        public bool HasIssues => mIssues.Any();
        /// <summary>
        /// Issues of any other severity count toward HasIssues only.
        /// </summary>
        public bool HasErrors => mIssues.Any(issue => issue.Severity.Equals(Plugins.Severity.ERROR));

        /// <summary>
        /// Every converted device is given this name, taken from the first application channel
        /// across all Ethernet configurations' segments.
        /// </summary>
        private string ApplicationName => mVectorToolCfg.AbstractEthernetConfigurations
                                                        .SelectMany(cfg => cfg.Segments)
                                                        .SelectMany(s => s.ApplicationChannels)
                                                        .First().ApplicationName;

        private ObservableCollection<Error> mIssues = new ObservableCollection<Error>();
        private ObservableCollection<ChannelMapping> mChannelMappings = new ObservableCollection<ChannelMapping>();
        private ObservableCollection<DeviceSource> mDeviceSources = new ObservableCollection<DeviceSource>();

        /// <summary>
        /// Result of the last Merge, kept sorted; empty until the issues page has been shown.
        /// </summary>
        private readonly List<MigrationDevice> mMergedDevices = new List<MigrationDevice>();

        public MigrationWizardViewModel(IMigrationService migrationService, IXlApiService xlApiService, 
            IPersistencyService persistencyService, IMergeApplicationService mergeApplicationService, byte[] vectorToolXmlDocument)
        {
            mMigrationService = migrationService;
            mXlApiService = xlApiService;
            mPersistencyService = persistencyService;
            mMergeApplicationService = mergeApplicationService;
            // Called before the configuration is deserialized; a failing backup is only written to
            // the console, so construction continues.
            BackUpV2Devices();
            mVectorToolCfg = Serialization.Deserialize(vectorToolXmlDocument, false);

            // Every add to or clear of the issue list raises change notifications for HasIssues
            // and HasErrors.
            mIssues.CollectionChanged += MIssues_CollectionChanged;
            mInitTime = DateTime.Now;
        }

        private RelayCommand mOnIssuesPageCommand;
        /// <summary>
        /// Each command is created on first access and reused afterwards.
        /// </summary>
        public RelayCommand OnIssuesPageCommand => mOnIssuesPageCommand ?? (mOnIssuesPageCommand = new RelayCommand(Merge));

        private RelayCommand mOnDevicePageCommand;
        public RelayCommand OnDevicePageCommand => mOnDevicePageCommand ?? (mOnDevicePageCommand = new RelayCommand(InitDevicePage));

        private RelayCommand mBrowseVasetCommand;
        public RelayCommand BrowseVasetCommand => mBrowseVasetCommand ?? (mBrowseVasetCommand = new RelayCommand(BrowseVaset));

        private RelayCommand<MigrationDevice> mSelectDeviceCommand;
        public RelayCommand<MigrationDevice> SelectDeviceCommand => mSelectDeviceCommand ?? (mSelectDeviceCommand = new RelayCommand<MigrationDevice>(SelectDevice));

        private RelayCommand<MigrationDevice> mUnselectDeviceCommand;
        public RelayCommand<MigrationDevice> UnselectDeviceCommand => mUnselectDeviceCommand ?? (mUnselectDeviceCommand = new RelayCommand<MigrationDevice>(UnselectDevice));

        private RelayCommand mCopyReportToClipboardCommand;
        public RelayCommand CopyReportToClipboardCommand => mCopyReportToClipboardCommand ?? (mCopyReportToClipboardCommand = new RelayCommand(CopyReportToClipboard));

        private RelayCommand<string> mOpenInBrowserCommand;

        public RelayCommand<string> OpenInBrowserCommand => mOpenInBrowserCommand ?? (mOpenInBrowserCommand = new RelayCommand<string>(OpenInBrowser));

        private static void OpenInBrowser(string url)
        {
            Process.Start(url);
        }

        private void CopyReportToClipboard()
        {
            // Joins the issue texts with newlines, so the texts a and b become a, newline, b.
            Clipboard.SetText(Issues.Select(i => i.ErrorText).Aggregate((a, b) => a + "\n" + b));
        }

        /// <summary>
        /// Selects devices automatically only when exactly one device combination covers every
        /// channel mapping; an ambiguous search, or one that finds no combination, leaves the
        /// selection untouched.
        /// </summary>
        private void AutoSelection()
        {
            List<MigrationDevice> autoselect = new List<MigrationDevice>();
            // A false result means two different fulfilling combinations were found.
            if (!AutoSelectRecursively(new List<MigrationDevice>(), ref autoselect))
            {
                return;
            }

            foreach (var device in autoselect)
            {
                SelectDevice(device);
            }
        }

        /// <summary>
        /// Depth-first search over devices that offer at least one mapped application channel,
        /// extending selectedDevices one device at a time. A step that maps any channel twice is
        /// undone and skipped; a step that covers every channel exactly once is stored in
        /// resultingCombination. Only devices on the current path are excluded, so the same set is
        /// reached in every order, which is accepted because an equal set leaves Except empty.
        /// Example: channels A and B, d1 offers A, d2 offers B, d3 offers both; {d1,d2} and {d3}
        /// both fulfil, so the search returns false.
        /// </summary>
        private bool AutoSelectRecursively(IEnumerable<MigrationDevice> selectedDevices, ref List<MigrationDevice> resultingCombination)
        {
            List<MigrationDevice> steppedDevices = selectedDevices.ToList();

            foreach (var device in AvailableDevices.ToList().Except(steppedDevices).ToList()
                .Where(d => ChannelMappings.Any(ch => d.AppChannels.Contains(ch.AppChannel))))
            {
                steppedDevices.Add(device);

                if (IsOvermapped(steppedDevices))
                {
                    steppedDevices.Remove(device);
                    continue;
                }

                if (IsFulfilled(steppedDevices))
                {
                    // A stored device missing from the current set means a second, distinct
                    // solution exists.
                    if (resultingCombination.Any()
                        && resultingCombination.Except(steppedDevices).Any())
                    {
                        return false;
                    }

                    resultingCombination = new List<MigrationDevice>(steppedDevices);
                }

                // Passes an ambiguity found deeper straight up without exploring further.
                if (AutoSelectRecursively(steppedDevices, ref resultingCombination) == false)
                {
                    return false;
                }
                
                // Backtracks so the next sibling is tried on the same base set.
                steppedDevices.Remove(device);
            }
            return true;
        }

        private bool IsFulfilled(IEnumerable<MigrationDevice> devices)
        {
            // True when each mapping's application channel is offered by exactly one of the
            // devices; with no mappings at all it is true.
            return ChannelMappings.All(ch => devices.Count(d => d.AppChannels.Contains(ch.AppChannel)) == 1);
        }

        private bool IsOvermapped(IEnumerable<MigrationDevice> devices)
        {
            // Any channel offered by two or more devices makes the set unusable; the search prunes
            // on this.
            return ChannelMappings.Any(ch => devices.Count(d => d.AppChannels.Contains(ch.AppChannel)) > 1);
        }

        private void SelectDevice(MigrationDevice device)
        {
            // The device becomes a candidate on every mapping whose application channel it offers,
            // so a device with several matching channels lands on several mappings.
            foreach (var channel in ChannelMappings.Where(ch => device.AppChannels.Contains(ch.AppChannel)))
            {
                channel.AddCandidate(device);
            }
            device.IsSelected = true;
            CheckMappingAllowed();
        }

        private void UnselectDevice(MigrationDevice device)
        {
            // Removes the device from exactly the mappings that list it, mirroring SelectDevice.
            foreach (var channel in ChannelMappings.Where(ch => ch.DeviceCandidates.Contains(device)))
            {
                channel.RemoveCandidate(device);
            }
            device.IsSelected = false;
            CheckMappingAllowed();
        }

        private void InitDevicePage()
        {
            if (mIsDevicePageInitialized)
            {
                return;
            }

            // Order matters: the sources and channel mappings must exist before AutoSelection
            // reads them, and the final CheckMappingAllowed sets the flag even when nothing was
            // selected automatically.
            WaitForBackup();
            ConvertLastKnownConfigurations();
            ExtractChannels();
            AutoSelection();
            CheckMappingAllowed();

            mIsDevicePageInitialized = true;
        }

        private void WaitForBackup()
        {
            // The remaining wait is one second minus the time since construction; for example, 300
            // ms elapsed gives a 700 ms sleep on the calling thread, and a negative remainder
            // skips the sleep.
            TimeSpan difference = BACKUP_V2_DEVICES_WAIT_TIME.Subtract(DateTime.Now.Subtract(mInitTime));
            if (difference.TotalMilliseconds > 0)
            {
                Thread.Sleep(difference);
            }
        }

        private void BackUpV2Devices()
        {
            try
            {
                mXlApiService.BackUpAllV2Devices();
            }
            catch (Exception e)
            {
                Console.WriteLine($"Backing Up channel based network access devices failed: {e}");
            }
        }

        private void CheckMappingAllowed()
        {
            // Only checked devices count, and the devices of every source are considered together.
            IsMappingAllowed = IsFulfilled(AvailableDevices.Where(d => d.IsSelected));
        }

        private void BrowseVaset()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Vector Application Settings (*.vaset)|*.vaset",
                Multiselect = true,
            };
            
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // adds nothing.
            if (dialog.ShowDialog() != true) return;

            // Each chosen file becomes its own source appended to the list; devices added this way
            // are not auto-selected.
            DeviceSources.AddRange(ConvertImportedVasets(dialog.FileNames));
        }

        private void ConvertLastKnownConfigurations()
        {
            DeviceSource lastKnownDeviceSource = new DeviceSource {Source = "Currently or previously attached devices"};

            foreach (string backupVasetContent in mXlApiService.GetBackupVasetContents())
            {
                // The same backup text serves as both the device and the application settings,
                // with standalone migration turned off.
                var convertedDevices = mMigrationService.MigrateFromFullText(backupVasetContent, backupVasetContent, false);
                foreach (MigrationDevice device in convertedDevices)
                {
                    device.ApplicationName = ApplicationName;
                    lastKnownDeviceSource.Devices.Add(device);
                }
            }

            // All backed-up devices share this one source, which is added even when there were no
            // backups.
            DeviceSources.Add(lastKnownDeviceSource);
        }

        private IEnumerable<DeviceSource> ConvertImportedVasets(IEnumerable<string> vasetPaths)
        {
            List<DeviceSource> importedVasets = new List<DeviceSource>();
            foreach (var vasetPath in vasetPaths)
            {
                DeviceSource deviceSource = new DeviceSource {Source = Path.GetFileName(vasetPath)};
                try
                {
                    var convertedDevices = mMigrationService.Migrate(vasetPath);
                    foreach (MigrationDevice device in convertedDevices)
                    {
                        // Imported devices record their file path as origin; backed-up devices are
                        // not given one here.
                        device.Origin = vasetPath;
                        device.ApplicationName = ApplicationName;
                        deviceSource.Devices.Add(device);
                    }
                }
                catch (Exception)
                {
                }
                // A file that fails to convert still appears as a source, holding any devices
                // added before the exception.
                importedVasets.Add(deviceSource);
            }

            return importedVasets;
        }

        private void ExtractChannels()
        {
            // Cleared first so that a rerun does not duplicate mappings; one mapping is created
            // per application channel in every Ethernet configuration's segments.
            ChannelMappings.Clear();
            ChannelMappings.AddRange(mVectorToolCfg.Configurations.OfType<AbstractEthernetConfiguration>()
                .SelectMany(a => a.Segments).SelectMany(s => s.ApplicationChannels)
                .Select(ch => new ChannelMapping(ch)));
        }

        private void Merge()
        {
            // Lazy query over the current selections, handed directly to the merge service.
            var selectedDevices = AvailableDevices.Where(d => d.IsSelected);
            var mergedDevices = mMergeApplicationService.Merge(mVectorToolCfg, selectedDevices);

            // Both lists are rebuilt on each visit to the issues page, so results from earlier
            // visits never accumulate.
            mMergedDevices.Clear();
            Issues.Clear();
            // Sorted by hardware name, then by index; each device issue is prefixed with the
            // device's display name and a colon.
            foreach (MigrationDevice device in mergedDevices.OrderBy(d => d.HwName).ThenBy(d => d.HwIndex))
            {
                mMergedDevices.Add(device);
                foreach (var issue in device.Issues)
                {
                    Issues.Add(new Error(issue.Severity, device.DisplayName + ": " + issue.ErrorText));
                }
            }
        }

        public IEnumerable<MigrationDevice> MergedConfigurations()
        {
            // Returns the internal list itself, so a later Merge changes what the caller sees.
            return mMergedDevices;
        }

        private void MIssues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // These computed properties have no setters of their own, so their change
            // notifications are raised here.
            RaisePropertyChanged("HasIssues");
            RaisePropertyChanged("HasErrors");
        }
    }
}
