/*
 * Converts legacy device settings files (XML with the .vaset extension) into HardwareConfiguration
 * objects, yielding one MigrationDevice per DeviceConfig element. Both texts are first repaired by
 * quoting bare attribute values. Application channels, serial numbers and VLAN names are then read
 * from the whole documents into run-wide dictionaries. Each device is migrated in a fixed order:
 * reset the per-device maps, resolve the hardware type, build switches, ports and networks from
 * the operation mode, then apply segment, channel, VLAN, monitor and link-transparency settings,
 * and finally add host uplinks. All steps share the instance fields, so devices are migrated one
 * after another on that shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Plugins;
using ApplicationChannel = Vector.HardwareConfigurator.Model.AbstractDataModel.ApplicationChannel;

namespace Vector.HardwareConfigurator.Migration
{
    /// <summary>
    /// Results depend on the order of the private steps below: every parser that looks up ports or
    /// segments must run after the topology builders called from ParseGlobalConfig.
    /// </summary>
    public class MigrationService : IMigrationService
    {
        /// <summary>
        /// ParseApplicationInfos keeps only application entries whose Bustype equals this value and
        /// skips all others.
        /// </summary>
        private const int ETH_BUSTYPE = 4096;
        private const int CAN_BUSTYPE = 1;
        /// <summary>
        /// Prefix for network names; the network or channel index is appended, so network 3 becomes
        /// "Ethernet3".
        /// </summary>
        private const string DEFAULT_NETWORK_NAME = "Ethernet";

        /// <summary>
        /// Stored as the device's operation mode for mode 5 in ParseGlobalConfig, and compared in
        /// ParseSegmentConfig to skip segment settings. Being public, it can be compared with
        /// MigrationDevice.VasetOperationMode outside this class.
        /// </summary>
        public const string LEGACY_OPERATION_MODE = "Direct Connection With TAP (legacy)";

        /// <summary>
        /// Maps a 1-based physical channel index to the Port the topology builders created for it;
        /// later parsers look channels up here and skip those without an entry. It is filled with
        /// Add, so registering the same channel index twice for one device throws
        /// ArgumentException.
        /// </summary>
        private readonly Dictionary<int, Port> mChannelIndexToPortDict = new Dictionary<int, Port>();
        /// <summary>
        /// Maps a key to the one or two segments built under it: the network index in
        /// AddNetworkWithTwoSwitches, 1 in AddSwitch, and the channel index in AddDirectChannels.
        /// Segment and link-transparency settings use the file's segment index as this key, and
        /// MergeTwoSwitches replaces a pair with a single Link.
        /// </summary>
        private readonly Dictionary<int, List<Segment>> mSegmentIndexToSegments = new Dictionary<int, List<Segment>>();

        /// <summary>
        /// VLANs by VLAN ID, filled by ParseVlanNames and shared by all devices of one run.
        /// </summary>
        private readonly Dictionary<int, VLAN> mVlanIdToVlan = new Dictionary<int, VLAN>();

        /// <summary>
        /// Application channels per (hardware type, hardware index, 0-based hardware channel), read
        /// from the application settings file; SetSegmentAppChannels attaches them to segments.
        /// </summary>
        private readonly Dictionary<(uint HwType, int HwIndex, int HwChannel), List<ApplicationChannel>> mHwInstanceToAppChannels =
            new Dictionary<(uint HwType, int HwIndex, int HwChannel), List<ApplicationChannel>>();

        /// <summary>
        /// Serial numbers per (hardware type, hardware index) from Device elements; they override
        /// the serial guessed from the folder path.
        /// </summary>
        private readonly Dictionary<(uint HwType, int HwIndex), int> mHwInstanceToSerialNumber = new Dictionary<(uint HwType, int HwIndex), int>();

        /// <summary>
        /// Set only by the Simulation modes in ParseGlobalConfig; ParseVlanConfig does nothing
        /// while it is false. Cleared for each device.
        /// </summary>
        private bool mHasVlanConfig;
        /// <summary>
        /// Resolved in ParseTypeAndIndex. Its HWName selects every hardware-specific branch, and
        /// its HWType is part of the dictionary keys.
        /// </summary>
        private IHWType mHwType;
        private int mHwIndex;
        /// <summary>
        /// The configuration returned for the current device; it is replaced in
        /// InitBasicHardwareConfiguration, so each MigrationDevice gets its own.
        /// </summary>
        private HardwareConfiguration mHardwareConfiguration;
        /// <summary>
        /// Interface configuration added as the first entry of mHardwareConfiguration; EthChannels
        /// and uplinks are appended to it.
        /// </summary>
        private VectorInterfaceConfiguration mInterfaceConfig;
        /// <summary>
        /// Set by Migrate and read by GuessSerialAndArticleNumber. Calling MigrateFromFullText
        /// directly leaves the value from an earlier Migrate call, or null if there was none.
        /// </summary>
        private string mVasetPath;
        private DateTime mVasetLastWrite;
        /// <summary>
        /// Label of the chosen operation mode, copied to each MigrationDevice; it stays empty for
        /// hardware without modes.
        /// </summary>
        private string mVasetOperationMode;
        private readonly IPluginApiService mPluginApiService;
        /// <summary>
        /// Matches a value that directly follows '=' and does not start with a space or a quote,
        /// ending lazily before the next whitespace or '&gt;'. FixMalformedXml wraps each match in
        /// quotes.
        /// </summary>
        private readonly Regex mValuesWithoutQuotationMarks = new Regex(@"(?<==)[^ ""].*?(?=[\s\>])");

        public MigrationService(IPluginApiService pluginApiService)
        {
            // The plugin service is used only to resolve the hardware type number.
            mPluginApiService = pluginApiService;
        }

        /// <summary>
        /// Live view of the Ethernet networks in the current configuration; AddVlan uses it to find
        /// the network that owns a port.
        /// </summary>
        private IEnumerable<AbstractEthernetConfiguration> AbstractEthCfgs => mHardwareConfiguration.AbstractEthernetConfigurations;

        #region Public interface

        /// <summary>
        /// Uses one file both for the device configurations and for the application settings.
        /// </summary>
        public IEnumerable<MigrationDevice> Migrate(string vasetPath)
        {
            return Migrate(vasetPath, vasetPath, false);
        }

        /// <summary>
        /// Non-standalone migration, so ParseGlobalConfig uses the larger port and network counts.
        /// </summary>
        public IEnumerable<MigrationDevice> Migrate(string deviceVasetPath, string appSettingsVasetPath)
        {
            return Migrate(deviceVasetPath, appSettingsVasetPath, false);
        }

        /// <summary>
        /// isStandaloneMigration lowers the number of ports and networks built for several
        /// operation modes, for example 6 instead of 8 direct channels.
        /// </summary>
        public IEnumerable<MigrationDevice> Migrate(string deviceVasetPath, string appSettingsVasetPath, bool isStandaloneMigration)
        {
            // The extension check ignores case, so "a.VASET" passes. It runs before the existence
            // checks, so a wrong extension is reported even for a missing file.
            if (deviceVasetPath.EndsWith(".vaset", StringComparison.CurrentCultureIgnoreCase) == false)
            {
                throw new ArgumentException("Input path (" + deviceVasetPath + ") does not end with '.vaset'.");
            }

            if (appSettingsVasetPath.EndsWith(".vaset", StringComparison.CurrentCultureIgnoreCase) == false)
            {
                throw new ArgumentException("Input path (" + appSettingsVasetPath + ") does not end with '.vaset'.");
            }

            if (File.Exists(deviceVasetPath) == false)
            {
                throw new ArgumentException(deviceVasetPath + " not found.");
            }

            if (File.Exists(appSettingsVasetPath) == false)
            {
                throw new ArgumentException(appSettingsVasetPath + " not found.");
            }

            // Stored for GuessSerialAndArticleNumber and for the VasetLastWrite of every returned
            // device; only the device file's timestamp is kept.
            mVasetPath = deviceVasetPath;
            mVasetLastWrite = File.GetLastWriteTime(deviceVasetPath);
            return MigrateFromFullText(File.ReadAllText(deviceVasetPath), File.ReadAllText(appSettingsVasetPath), isStandaloneMigration);
        }

        /// <summary>
        /// Both texts must be well-formed XML after repair, or XElement.Parse throws. The shared
        /// dictionaries are filled eagerly here, but the returned sequence is lazy. Each device is
        /// migrated only when the caller enumerates it, and enumerating again reruns MigrateDevice
        /// and yields new objects. Calling this method again before enumeration finishes replaces
        /// the dictionaries that the pending devices read.
        /// </summary>
        public IEnumerable<MigrationDevice> MigrateFromFullText(
            string deviceVasetText, string appSettingsVasetText, bool isStandaloneMigration)
        {
            // The repair runs on raw text before parsing, because unquoted attribute values are
            // not valid XML.
            var deviceVasetFixedText = FixMalformedXml(deviceVasetText);
            var appSettingsVasetFixedText = FixMalformedXml(appSettingsVasetText);
            XElement deviceVasetRootElement = XElement.Parse(deviceVasetFixedText);
            XElement appSettingsRootElement = XElement.Parse(appSettingsVasetFixedText);

            // Application channels come from the application settings root, while serial numbers
            // and VLAN names come from the device root. All of them must be ready before any
            // device is migrated.
            ParseApplicationInfos(appSettingsRootElement);
            ParseSerialNumbers(deviceVasetRootElement);
            ParseVlanNames(deviceVasetRootElement);

            var deviceConfigElements = deviceVasetRootElement.Descendants("DeviceConfig");

            return deviceConfigElements.Select(d => MigrateDevice(d, isStandaloneMigration));
        }

        /// <summary>
        /// Builds mHwInstanceToAppChannels from every Application element. All six values are
        /// parsed before the bus type test, so a non-Ethernet entry that lacks one of them still
        /// throws.
        /// </summary>
        private void ParseApplicationInfos(XElement vasetRootElement)
        {
            mHwInstanceToAppChannels.Clear();

            var applicationElements = vasetRootElement.Descendants("Application");
            foreach (var applicationElement in applicationElements)
            {
                var name = applicationElement.Descendants("Name").First().Value;
                // Ch is 0-based: Ch 0 becomes the channel name "Eth1".
                var index = uint.Parse(applicationElement.Descendants("Ch").First().Value);
                // The key has the same shape as the one SetSegmentAppChannels builds, whose last
                // part is the segment or network index minus one.
                var hwTypeIndexHwChannelTuple = (
                    uint.Parse(applicationElement.Descendants("Hwtype").First().Value),
                    int.Parse(applicationElement.Descendants("Hwindex").First().Value),
                    int.Parse(applicationElement.Descendants("Hwchannel").First().Value));
                var busType = uint.Parse(applicationElement.Descendants("Bustype").First().Value);

                if (busType != ETH_BUSTYPE)
                {
                    continue;
                }

                // Several applications can share one hardware channel; they are collected in one
                // list.
                if (!mHwInstanceToAppChannels.ContainsKey(hwTypeIndexHwChannelTuple))
                {
                    mHwInstanceToAppChannels[hwTypeIndexHwChannelTuple] = new List<ApplicationChannel>();
                }

                mHwInstanceToAppChannels[hwTypeIndexHwChannelTuple].Add(
                    new ApplicationChannel
                    {
                        ApplicationName = name,
                        ChannelNumber = $"Eth{index + 1}"
                    });
            }
        }

        /// <summary>
        /// Builds the VLAN lookup from every VLAN element in the device file, giving each VLAN a
        /// fresh unique id on every call.
        /// </summary>
        private void ParseVlanNames(XElement vasetRootElement)
        {
            mVlanIdToVlan.Clear();

            var vlanConfigs = vasetRootElement.Descendants("VLAN");

            foreach (var vlanConfig in vlanConfigs)
            {
                var name = vlanConfig.Descendants("Name").First().Value;
                // Spaces become underscores, so "Test Vlan" is stored as "Test_Vlan" and the
                // rename is logged.
                var sanitizedName = name.Replace(' ', '_');
                if (sanitizedName != name)
                {
                    Console.WriteLine("Vlan '" + name + "' has been renamed to '" + sanitizedName + "'.");
                }

                // ushort.Parse throws for IDs outside 0 to 65535 or for non-numeric text.
                var id = ushort.Parse(vlanConfig.Descendants("ID").First().Value);

                var vlan = new VLAN
                {
                    Name = sanitizedName,
                    VLANId = id,
                    UniqueId = GenerateVlanGuid()
                };
                // Indexer assignment: a later VLAN with the same ID replaces the earlier one.
                mVlanIdToVlan[id] = vlan;
            }
        }

        /// <summary>
        /// The Serial element is optional, and devices without it keep the serial guessed from the
        /// path. When a (type, index) pair repeats, the last serial wins.
        /// </summary>
        private void ParseSerialNumbers(XElement vasetRootElement)
        {
            mHwInstanceToSerialNumber.Clear();

            var deviceElements = vasetRootElement.Descendants("Device");

            foreach (var deviceElement in deviceElements)
            {
                var hwTypeIndexTuple = (
                    uint.Parse(deviceElement.Descendants("Hwtype").First().Value),
                    int.Parse(deviceElement.Descendants("Hwindex").First().Value));

                if (deviceElement.Descendants("Serial").Any())
                {
                    mHwInstanceToSerialNumber[hwTypeIndexTuple] = int.Parse(deviceElement.Descendants("Serial").First().Value);
                }
            }
        }

        #endregion

        /// <summary>
        /// The order matters. The reset must come first because the maps are shared. The type and
        /// configuration must exist before ParseConfigs. The split and the host uplinks run last so
        /// they see the final segments and channels.
        /// </summary>
        private MigrationDevice MigrateDevice(XElement deviceConfigElement, bool isStandaloneMigration)
        {
            ResetDeviceWideMembers();

            ParseTypeAndIndex(deviceConfigElement);

            Console.WriteLine($"Starting export of {mHwType.HWName} Index {mHwIndex}.");

            InitBasicHardwareConfiguration();
            ParseConfigs(deviceConfigElement, isStandaloneMigration);
            SplitVn5610Network();
            ConfigureEthernetHost();

            // Each device gets the run's file timestamp and the mode label set in
            // ParseGlobalConfig.
            return new MigrationDevice(mHardwareConfiguration)
            {
                VasetLastWrite = mVasetLastWrite,
                VasetOperationMode = mVasetOperationMode
            };
        }

        /// <summary>
        /// Hwtype is parsed as int for the plugin lookup, while the dictionaries key on the uint
        /// HWType of the returned object.
        /// </summary>
        private void ParseTypeAndIndex(XElement deviceConfigElement)
        {
            mHwIndex = int.Parse(deviceConfigElement.Descendants("Hwindex").First().Value);
            var hwTypeNumber = int.Parse(deviceConfigElement.Descendants("Hwtype").First().Value);
            mHwType = mPluginApiService.GetHWType(hwTypeNumber);
        }

        private void InitBasicHardwareConfiguration()
        {
            mHardwareConfiguration = new HardwareConfiguration();

            // The interface configuration comes from DynamicVNCreator by hardware name. An
            // EthernetConfiguration is attached so channels can be added later.
            mInterfaceConfig = DynamicVNCreator.CreateInstance(mHwType.HWName);

            mInterfaceConfig.EthernetConfiguration = new EthernetConfiguration();
            mInterfaceConfig.HwIndex = mHwIndex;
            (mInterfaceConfig.ArticleNumber, mInterfaceConfig.SerialNumber) = GuessSerialAndArticleNumber();

            if (mHwInstanceToSerialNumber.TryGetValue((mHwType.HWType, mHwIndex), out var serialNumber))
            {
                mInterfaceConfig.SerialNumber = serialNumber;
            }

            mHardwareConfiguration.Configurations.Add(mInterfaceConfig);
        }

        /// <summary>
        /// Reads both numbers from a folder layout of the form article-serial/v2/file.vaset. For
        /// cfg/1234-5678/v2/a.vaset, the folder ends with "v2" and its parent is named "1234-5678",
        /// so the result is (1234, 5678). Any other layout yields (-1, -1). A two-part name that is
        /// not numeric makes int.Parse throw.
        /// </summary>
        private (int ArticleNumber, int SerialNumber) GuessSerialAndArticleNumber()
        {
            var folderName = Path.GetDirectoryName(mVasetPath);
            if (!string.IsNullOrEmpty(folderName) &&
                folderName.EndsWith("v2") &&
                Directory.GetParent(folderName).Name is { } articleAndSerialNumber &&
                articleAndSerialNumber.Split('-').ToList() is { Count: 2 } tokens)
            {
                return (ArticleNumber: int.Parse(tokens.First()), SerialNumber: int.Parse(tokens.Last()));
            }

            return (ArticleNumber: -1, SerialNumber: -1);
        }

        /// <summary>
        /// The global config runs first because it creates the ports and segments that every later
        /// parser looks up. Segment merges run before channel parsing, and link transparency runs
        /// last so it sees merged links. IsIxVariant reads the channel config before any of this.
        /// ChannelConfig is required; the other sections may be absent and are then passed as null.
        /// </summary>
        private void ParseConfigs(XElement deviceConfigElement, bool isStandaloneMigration)
        {
            var channelConfigElement = deviceConfigElement.Descendants("ChannelConfig").First();

            ParseGlobalConfig(deviceConfigElement.Descendants("GlobalConfig").FirstOrDefault(), IsIxVariant(channelConfigElement), isStandaloneMigration);
            ParseSegmentConfig(deviceConfigElement.Descendants("SegmentConfig").FirstOrDefault());
            ParseChannelConfig(channelConfigElement);
            ParseVlanConfig(deviceConfigElement.Descendants("VLANConfig").FirstOrDefault());
            ParseMonitorConfig(deviceConfigElement.Descendants("MonitorConfig").FirstOrDefault());
            ParseLinkTransparencyConfig(deviceConfigElement.Descendants("LinkTransparencyConfig").FirstOrDefault());
        }

        /// <summary>
        /// segmentIndex is 1-based while the Hwchannel key is 0-based, so network 2 takes the
        /// applications of hardware channel 1.
        /// </summary>
        private void SetSegmentAppChannels(Segment segment, int segmentIndex)
        {
            var tuple = (mHwType.HWType, mHwIndex, segmentIndex - 1);
            if (mHwInstanceToAppChannels.ContainsKey(tuple))
            {
                segment.ApplicationChannels.AddRange(mHwInstanceToAppChannels[tuple]);
            }
        }

        // Port configuration handling
        private void ParseGlobalConfig(XElement globalConfigElement, bool isIxVariant, bool isStandaloneMigration)
        {
            // A missing GlobalConfig or OperationMode is read as "0". The mode switches below
            // reject that with an exception, but the first hardware case ignores the mode.
            string operationModeText = globalConfigElement?.Descendants("OperationMode").FirstOrDefault()?.Value ?? "0";

            ushort operationMode = ushort.Parse(operationModeText);

            // Reset for each device; it stays empty for the first hardware case, which has no
            // operation mode.
            mVasetOperationMode = string.Empty;

            switch (mHwType.HWName)
            {
                case "VN5610":
                case "VN5610A":
                    // Builds one network with Switch1 on channel 1 and Switch2 on channel 2, and
                    // both switches receive application channels. SplitVn5610Network may later
                    // move Switch2 into its own network.
                    AddNetworkWithTwoSwitches(1, 1, 2, true);
                    break;
                case "VT6306":
                    switch (operationMode)
                    {
                        case 1:
                            mVasetOperationMode = "Simulation";
                            mHasVlanConfig = true;
                            // Simulation mode builds one switch holding all ports (8, or 6 when
                            // standalone) and enables VLAN parsing.
                            AddSwitch(isStandaloneMigration ? 6 : 8);
                            break;

                        case 2:
                            mVasetOperationMode = "Measurement";
                            for (int i = 1; i <= (isStandaloneMigration ? 3 : 4); i++)
                            {
                                // Measurement mode pairs consecutive channels: network i gets
                                // channels 2i-1 and 2i, so network 3 uses channels 5 and 6.
                                AddNetworkWithTwoSwitches(i, 2 * i - 1, 2 * i);
                            }
                            break;

                        case 3:
                            mVasetOperationMode = "Direct Connection";
                            // Direct connection builds one network per channel: 8, or 6 when
                            // standalone.
                            AddDirectChannels(isStandaloneMigration ? 6 : 8);
                            break;

                        case 4:
                            mVasetOperationMode = "Media Conversion";
                            for (int i = 1; i <= (isStandaloneMigration ? 1 : 2); i++)
                            {
                                AddNetworkWithTwoSwitches(i, 2 * i - 1, 2 * i);
                            }

                            // Networks 3 and 4 pair channels two apart: network 3 gets channels 5
                            // and 7, and network 4 gets 6 and 8. In standalone mode only network 1
                            // precedes them, so channels 3 and 4 get no port.
                            for (int i = 3; i <= 4; i++)
                            {
                                AddNetworkWithTwoSwitches(i, i + 2, i + 4);
                            }

                            break;

                        default:
                            throw new Exception("Unexpected operation mode");
                    }

                    break;
                case "VN5640":
                    switch (operationMode)
                    {
                        case 1:
                            mVasetOperationMode = "Simulation";
                            mHasVlanConfig = true;
                            AddSwitch(isStandaloneMigration ? 12 : 16);
                            break;

                        case 2:
                            mVasetOperationMode = "Measurement";
                            for (int i = 1; i <= (isStandaloneMigration ? 6 : 8); i++)
                            {
                                AddNetworkWithTwoSwitches(i, 2 * i - 1, 2 * i);
                            }
                            break;

                        // Mode 5 builds the same direct channels as mode 3, but its legacy label
                        // later makes ParseSegmentConfig skip.
                        case 5:
                            mVasetOperationMode = LEGACY_OPERATION_MODE;
                            AddDirectChannels(isStandaloneMigration ? 12 : 16);
                            break;

                        case 3:
                            mVasetOperationMode = "Direct Connection";
                            AddDirectChannels(isStandaloneMigration ? 12 : 16);
                            break;

                        case 4:
                            {
                                mVasetOperationMode = "Media Conversion";

                                // The variant flag changes the pairing. Networks 1 to 4 pair
                                // channel i with channel i+12 (1 with 13, up to 4 with 16).
                                // Networks 5 to 8 pair consecutive channels starting at 5, so
                                // network 6 gets channels 7 and 8.
                                if (isIxVariant)
                                {
                                    for (int i = 1; i <= 4; i++)
                                    {
                                        AddNetworkWithTwoSwitches(i, i, i + 12);
                                    }

                                    for (int i = 5; i <= (isStandaloneMigration ? 6 : 8); i++)
                                    {
                                        AddNetworkWithTwoSwitches(i, 5 + (i - 5) * 2, 5 + (i - 5) * 2 + 1);
                                    }
                                }
                                else
                                {
                                    // Without the variant flag, networks 1 to 4 pair consecutive
                                    // channels (1-2 up to 7-8). Networks 5 to 8 pair channel i+4
                                    // with channel i+8, so network 5 gets 9 and 13 and network 8
                                    // gets 12 and 16. Standalone mode drops networks 4 and 8.
                                    for (int i = 1; i <= (isStandaloneMigration ? 3 : 4); i++)
                                    {
                                        AddNetworkWithTwoSwitches(i, 2 * i - 1, 2 * i);
                                    }

                                    for (int i = 5; i <= (isStandaloneMigration ? 7 : 8); i++)
                                    {
                                        AddNetworkWithTwoSwitches(i, i + 4, i + 8);
                                    }
                                }

                                break;
                            }
                        default:
                            throw new Exception("Unexpected operation mode");
                    }

                    break;
                // Any other hardware name stops the device with an exception. Because results are
                // lazy, the exception surfaces when the caller enumerates that device.
                default:
                    throw new Exception("Unexpected Hardware: " + mHwType.HWName);
            }
        }

        /// <summary>
        /// Creates the list on first use; callers add one or two segments per key.
        /// </summary>
        private void AddToSegmentIndexDictionary(int index, Segment segment)
        {
            if (!mSegmentIndexToSegments.ContainsKey(index))
            {
                mSegmentIndexToSegments[index] = new List<Segment>();
            }

            mSegmentIndexToSegments[index].Add(segment);
        }

        /// <summary>
        /// Builds one network named "Ethernet" plus networkIndex, holding two single-port switches
        /// named by segment indices 2n-1 and 2n. Both switches are registered under networkIndex,
        /// not under their own segment numbers. Example: networkIndex 2 with channels 3 and 4 gives
        /// Switch3/Port3 and Switch4/Port4 in "Ethernet2", keyed 2, with the applications of
        /// hardware channel 1 on Switch3 only.
        /// </summary>
        private void AddNetworkWithTwoSwitches(
            int networkIndex, int firstChannelIndex, int secondChannelIndex, bool setAppChannelsOnBothSwitches = false)
        {
            var firstSegmentIndex = networkIndex * 2 - 1;
            var secondSegmentIndex = networkIndex * 2;

            var firstSegment = new Segment
            {
                Name = $"Switch{firstSegmentIndex}",
                SegmentType = SegmentEnumType.Switch
            };
            var secondSegment = new Segment
            {
                Name = $"Switch{secondSegmentIndex}",
                SegmentType = SegmentEnumType.Switch
            };

            SetSegmentAppChannels(firstSegment, networkIndex);
            // The second switch gets applications only on request, and they are taken from the
            // next hardware channel (networkIndex + 1).
            if (setAppChannelsOnBothSwitches)
            {
                SetSegmentAppChannels(secondSegment, networkIndex + 1);
            }

            var firstPort = new Port { Name = $"Port{firstChannelIndex}", UniqueId = GeneratePortGuid() };
            var secondPort = new Port { Name = $"Port{secondChannelIndex}", UniqueId = GeneratePortGuid() };

            // Add throws if a channel index is already in use, so the pairings in
            // ParseGlobalConfig must not overlap within one device.
            mChannelIndexToPortDict.Add(firstChannelIndex, firstPort);
            mChannelIndexToPortDict.Add(secondChannelIndex, secondPort);

            firstSegment.Ports.Add(firstPort);
            secondSegment.Ports.Add(secondPort);

            AddToSegmentIndexDictionary(networkIndex, firstSegment);
            AddToSegmentIndexDictionary(networkIndex, secondSegment);

            var ethCfg = new AbstractEthernetConfiguration { NetworkName = DEFAULT_NETWORK_NAME + networkIndex };
            mHardwareConfiguration.Configurations.Add(ethCfg);

            ethCfg.Segments.Add(firstSegment);
            ethCfg.Segments.Add(secondSegment);
        }

        /// <summary>
        /// Builds a single network "Ethernet1" with one switch carrying ports 1 to channelsCount.
        /// The whole switch is keyed as segment 1 and receives the applications of hardware channel
        /// 0.
        /// </summary>
        private void AddSwitch(int channelsCount)
        {
            var switchElement = new Segment { Name = "Switch", SegmentType = SegmentEnumType.Switch };

            SetSegmentAppChannels(switchElement, 1);
            for (int i = 1; i <= channelsCount; i++)
            {
                var port = new Port { Name = $"Port{i}", UniqueId = GeneratePortGuid() };
                mChannelIndexToPortDict.Add(i, port);

                switchElement.Ports.Add(port);
            }

            AddToSegmentIndexDictionary(1, switchElement);

            var ethCfg = new AbstractEthernetConfiguration { NetworkName = "Ethernet1" };
            mHardwareConfiguration.Configurations.Add(ethCfg);
            ethCfg.Segments.Add(switchElement);
        }

        /// <summary>
        /// Builds one network and one single-port switch per channel, each keyed by its channel
        /// index. Channel 3 gives Switch3, Port3 and "Ethernet3", with the applications of hardware
        /// channel 2.
        /// </summary>
        private void AddDirectChannels(int channelsCount)
        {
            for (int i = 1; i <= channelsCount; i++)
            {
                var switchElement = new Segment { Name = $"Switch{i}", SegmentType = SegmentEnumType.Switch };
                SetSegmentAppChannels(switchElement, i);

                var port = new Port { Name = $"Port{i}", UniqueId = GeneratePortGuid() };
                mChannelIndexToPortDict.Add(i, port);

                switchElement.Ports.Add(port);

                AddToSegmentIndexDictionary(i, switchElement);

                var ethCfg = new AbstractEthernetConfiguration { NetworkName = DEFAULT_NETWORK_NAME + i };
                mHardwareConfiguration.Configurations.Add(ethCfg);
                ethCfg.Segments.Add(switchElement);
            }
        }

        /// <summary>
        /// Replaces the pair of switches under a key with one Link segment carrying both ports and
        /// both application lists. Keys with fewer than two segments, including a pair already
        /// merged, are left alone, so a second merge request for the same key does nothing.
        /// </summary>
        private void MergeTwoSwitches(int segmentIndex)
        {
            if (!mSegmentIndexToSegments.TryGetValue(segmentIndex, out var segments) || segments.Count < 2)
            {
                return;
            }

            var switch1 = segments[0];
            var switch2 = segments[1];

            // The owning network is found by reference to the first switch. Clearing its segment
            // list also drops the second switch, because the pair was built in the same network.
            var networkConfig = mHardwareConfiguration.AbstractEthernetConfigurations.First(a => a.Segments.Any(s => s == switch1));
            networkConfig.Segments.Clear();

            var link = new Segment
            {
                Name = $"Link{segmentIndex}",
                SegmentType = SegmentEnumType.Link
            };
            link.Ports.AddRange(switch1.Ports);
            link.Ports.AddRange(switch2.Ports);
            link.ApplicationChannels.AddRange(switch1.ApplicationChannels);
            link.ApplicationChannels.AddRange(switch2.ApplicationChannels);

            networkConfig.Segments.Add(link);

            // Afterwards the key maps to the link alone, so ParseLinkTransparencyConfig, which
            // skips keys with more than one segment, can configure it.
            mSegmentIndexToSegments[segmentIndex].Clear();
            AddToSegmentIndexDictionary(segmentIndex, link);
        }

        /// <summary>
        /// Each call makes a new random id, so ids differ between runs over the same file.
        /// </summary>
        private string GeneratePortGuid()
        {
            return $"Port_{Guid.NewGuid()}";
        }

        private string GenerateEthChannelGuid()
        {
            return $"Eth_{Guid.NewGuid()}";
        }

        private string GenerateVlanGuid()
        {
            return "VLAN" + Guid.NewGuid();
        }

        /// <summary>
        /// True when any channel has Speed 9, which SetEthChannelSpeed treats as forced 1 Gbit/s.
        /// ushort.Parse throws on a non-numeric Speed.
        /// </summary>
        private bool IsIxVariant(XElement channelConfigElement)
        {
            return channelConfigElement.Descendants("Speed").Any(s => ushort.Parse(s.Value) == 9);
        }

        // Segment configuration handling
        private void ParseSegmentConfig(XElement segmentConfigElement)
        {
            // Legacy direct mode keeps one switch per key, so its segment settings are ignored.
            if (mVasetOperationMode == LEGACY_OPERATION_MODE)
            {
                return;
            }

            // For hardware names with this prefix, the bypass is read per channel in
            // ParseChannelConfig instead.
            if (mHwType.HWName.StartsWith("VN5610"))
            {
                return;
            }

            if (segmentConfigElement == null)
            {
                return;
            }

            var segmentElements = segmentConfigElement.Descendants("Segment");
            foreach (var segmentElement in segmentElements)
            {
                var index = segmentElement.Attribute("index")?.Value;
                if (index == null)
                {
                    // Every Segment element needs an index attribute; a missing one aborts the
                    // device.
                    throw new InvalidOperationException();
                }

                var segmentIndex = ushort.Parse(index);
                // Segments that were not built for this mode, such as those beyond the standalone
                // count, are logged and skipped.
                if (!mSegmentIndexToSegments.ContainsKey(segmentIndex))
                {
                    Console.WriteLine(
                        $"Segment conifguration for Segment {segmentIndex} is ignored since the segment is not present in the migrated configuration.");
                    continue;
                }

                if (segmentElement.Descendants("Bypass").Any())
                {
                    var type = ushort.Parse(segmentElement.Descendants("Bypass").First().Value);
                    // Bypass 1 and 2 both merge the pair into a link, 0 keeps the switches, and
                    // any other value throws.
                    switch (type)
                    {
                        case 0:
                            break;

                        case 1:
                        case 2:
                            MergeTwoSwitches(segmentIndex);

                            // ignoring BypassTime and BypassCount
                            break;

                        default:
                            throw new Exception("Unexpected Bypass type");
                    }
                }

                // ignoring Prolongation, MasterChannel, SlaveChannel
            }
        }

        // Channel configuration handling
        private void ParseChannelConfig(XElement channelConfigElement)
        {
            // Creates one EthChannel for each Phy element whose index has a port. It reads Reset,
            // Connector, Layer, Speed, Duplex, Clock, Mdi and Autoscan, and each of these must be
            // present (except Clock on fibre), or First throws.
            var channelElements = channelConfigElement.Descendants("Phy");

            foreach (var channelElement in channelElements)
            {
                var index = channelElement.Attribute("index")?.Value;
                if (index == null)
                {
                    throw new InvalidOperationException();
                }

                var channelIndex = ushort.Parse(index);
                // Channels without a port, for example 7 and 8 in a standalone 6-port mode, are
                // logged and skipped.
                if (!mChannelIndexToPortDict.ContainsKey(channelIndex))
                {
                    Console.WriteLine($"Channel {channelIndex} will not be migrated due to hardware constraints.");
                    continue;
                }

                // For this hardware, the per-channel Bypass merges the pair keyed by the channel
                // index. Its only pair is keyed 1, so a bypass on channel 1 merges it, while one
                // on channel 2 finds no key and returns.
                if (mHwType.HWName.StartsWith("VN5610") && channelElement.Descendants("Bypass").Any())
                {
                    var type = ushort.Parse(channelElement.Descendants("Bypass").First().Value);
                    switch (type)
                    {
                        case 0:
                            break;

                        case 1:
                        case 2:
                            MergeTwoSwitches(channelIndex);
                            break;

                        default:
                            throw new Exception("Unexpected Bypass type");
                    }

                    // ignoring BypassTime and BypassCount
                }

                // PortRef ties the channel to the port built by the topology step, so the link
                // survives merges that move ports into a Link segment.
                var ethChannel = new EthChannel
                {
                    UniqueID = GenerateEthChannelGuid(),
                    PhysicalPortNumber = channelIndex,
                    PortRef = mChannelIndexToPortDict[channelIndex].UniqueId
                };

                var reset = ushort.Parse(channelElement.Descendants("Reset").First().Value);

                // Both accepted Reset values enable the channel; any other value throws.
                switch (reset)
                {
                    case 0:
                        ethChannel.AdminMode = true;
                        break;
                    case 1:
                        ethChannel.AdminMode = true;
                        break;
                    default:
                        throw new Exception("Unexpected connector type");
                }


                // ignoring Sniffer

                var connectorType = ushort.Parse(channelElement.Descendants("Connector").First().Value);
                switch (connectorType)
                {
                    case 0:
                        ethChannel.Connector = ConnectorType.TX;
                        break;

                    case 1:
                        ethChannel.Connector = ConnectorType.FX;
                        break;

                    case 2:
                        ethChannel.Connector = ConnectorType.FTx;
                        break;

                    default:
                        throw new Exception("Unexpected connector type");
                }

                var layer = ushort.Parse(channelElement.Descendants("Layer").First().Value);
                // Layer values 0 to 2 leave LegacyMode unset and 5 sets it; 3, 4 and anything
                // above 5 throw.
                if (layer <= 2)
                {
                    // ignoring L1/L2
                }
                else if (layer == 5)
                {
                    ethChannel.LegacyMode = true;
                }
                else
                {
                    throw new Exception("Unexpected connector type");
                }

                var speed = ushort.Parse(channelElement.Descendants("Speed").First().Value);
                var duplex = ushort.Parse(channelElement.Descendants("Duplex").First().Value);

                // Duplex values 0 to 3 are accepted, and all of them use the full-duplex speed
                // table; other values throw.
                switch (duplex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        SetEthChannelSpeed(ethChannel, speed, true);
                        break;
                    default:
                        throw new Exception("Unexpected Phy Duplex");
                }

                // Fibre connectors never get a clock role, and their Clock element is not read.
                if (ethChannel.Connector == ConnectorType.FX)
                {
                    // ignore clock on fibre
                    ethChannel.MasterSlave = null;
                }
                else
                {
                    // Clock 0 leaves no master/slave role, 1 and 2 choose master1 and master2, 3
                    // chooses Slave, and other values throw.
                    var clock = ushort.Parse(channelElement.Descendants("Clock").First().Value);
                    switch (clock)
                    {
                        case 0:
                            ethChannel.MasterSlave = null;
                            break;

                        case 1:
                            ethChannel.MasterSlave = BrClockType.master1;
                            break;

                        case 2:
                            ethChannel.MasterSlave = BrClockType.master2;
                            break;

                        case 3:
                            ethChannel.MasterSlave = BrClockType.Slave;
                            break;

                        default:
                            throw new Exception("Unexpected Clock");
                    }
                }

                // Ignoring PreEmphasis

                var mdi = ushort.Parse(channelElement.Descendants("Mdi").First().Value);

                // Unknown Mdi values fall back to AutoCrossing instead of throwing.
                switch (mdi)
                {
                    case 1:
                        ethChannel.MdiMode = MDIType.AutoCrossing;
                        break;

                    case 2:
                        ethChannel.MdiMode = MDIType.MDI;
                        break;

                    case 3:
                        ethChannel.MdiMode = MDIType.MDIX;
                        break;

                    default:
                        ethChannel.MdiMode = MDIType.AutoCrossing;
                        break;
                }

                // ignore EEE

                // ignore FlowControl

                var autoscan = ushort.Parse(channelElement.Descendants("Autoscan").First().Value);
                // Autoscan 1 sets master1 after the clock step, so it overrides a Clock of 0, 2 or
                // 3 and also applies to fibre.
                if (autoscan == 0)
                {
                }
                else if (autoscan == 1)
                {
                    ethChannel.MasterSlave = BrClockType.master1;
                }
                else
                {
                    throw new Exception("Unexpected Autoscan");
                }

                mInterfaceConfig.EthernetConfiguration.EthChannels.Add(ethChannel);
            }
        }

        // Vlan configuration handling
        private void ParseVlanConfig(XElement vlanConfigElement)
        {
            // Runs only in Simulation mode and only when a VLANConfig element exists.
            if (vlanConfigElement == null)
            {
                return;
            }

            if (!mHasVlanConfig)
            {
                return;
            }

            // Flags is parsed as hexadecimal, so "1" gives 1, while "10" gives 16 and throws
            // below.
            var flags = Convert.ToInt32(vlanConfigElement.Descendants("Flags").First().Value, 16);
            switch (flags)
            {
                case 0:
                    return;

                case 1:
                    // implicit port / vlan assignment
                    {
                        // Implicit assignment: each VLAN element lists member channels. Each
                        // migrated channel's port gets a membership, and the VLAN is added to that
                        // port's network. An ID that ParseVlanNames did not read makes the indexer
                        // throw KeyNotFoundException.
                        var vlanElements = vlanConfigElement.Descendants("VLAN");
                        foreach (var element in vlanElements)
                        {
                            var id = ushort.Parse(element.Descendants("ID").First().Value);
                            var vlan = mVlanIdToVlan[id];

                            var channels = element.Descendants("Channel");
                            foreach (var channel in channels)
                            {
                                var channelIndex = int.Parse(channel.Value);
                                if (!mChannelIndexToPortDict.ContainsKey(channelIndex))
                                {
                                    Console.WriteLine($"Vlan setting for channel {channelIndex} is ignored since the channel is not migrated.");
                                    continue;
                                }

                                var port = mChannelIndexToPortDict[channelIndex];

                                port.VLANMemberships.Add(new VLANMembership { VLANRef = vlan.UniqueId });
                                AddVlan(port, vlan);
                            }
                        }

                        // explicit port / vlan assignment
                        var vlanChannelsElements = vlanConfigElement.Descendants("VLANChannels");
                        // Explicit assignment: one VLANChannels element per channel, giving the
                        // ingress VLAN, the tag type and the egress flag.
                        foreach (var element in vlanChannelsElements)
                        {
                            var channelIndex = int.Parse(element.Descendants("Channel").First().Value);
                            if (!mChannelIndexToPortDict.ContainsKey(channelIndex))
                            {
                                Console.WriteLine($"Vlan setting for channel {channelIndex} is ignored since the channel is not migrated.");
                                continue;
                            }

                            var port = mChannelIndexToPortDict[channelIndex];

                            // TagID selects the ingress VLAN; the Tag step below then decides
                            // whether that ingress setting is kept.
                            var tagId = element.Descendants("TagID").FirstOrDefault()?.Value;
                            if (!string.IsNullOrEmpty(tagId))
                            {
                                var id = ushort.Parse(tagId);
                                var vlan = mVlanIdToVlan[id];
                                port.IngressVLANConfiguration = new IngressVLANConfiguration { VLANRef = vlan.UniqueId };

                                AddVlan(port, vlan);
                            }

                            var tag = element.Descendants("Tag").FirstOrDefault()?.Value;
                            // Odd Tag values keep the ingress VLAN and set its TPID (1 DotQ, 3
                            // 88A8, 5 9100). Even values 0, 2 and 4, and a missing Tag, remove the
                            // ingress setting. An odd Tag needs a TagID on the same element, since
                            // it writes to the ingress configuration.
                            if (!string.IsNullOrEmpty(tag))
                            {
                                var type = ushort.Parse(tag);
                                switch (type)
                                {
                                    case 0:
                                        port.IngressVLANConfiguration = null;
                                        break;

                                    case 1:
                                        port.IngressVLANConfiguration.DoubleTaggingTPID = TPIDType.DotQ;
                                        break;

                                    case 2:
                                        port.IngressVLANConfiguration = null;
                                        break;

                                    case 3:
                                        port.IngressVLANConfiguration.DoubleTaggingTPID = TPIDType._88A8;
                                        break;

                                    case 4:
                                        port.IngressVLANConfiguration = null;
                                        break;

                                    case 5:
                                        port.IngressVLANConfiguration.DoubleTaggingTPID = TPIDType._9100;
                                        break;

                                    default:
                                        throw new Exception("Unexpected Tag");
                                }
                            }
                            else
                            {
                                port.IngressVLANConfiguration = null;
                            }

                            var flag = element.Descendants("Flags").FirstOrDefault()?.Value;
                            // Flag 1 makes the port remove one VLAN tag on egress; 0 changes
                            // nothing and other values throw.
                            if (!string.IsNullOrEmpty(flag))
                            {
                                var type = ushort.Parse(flag);
                                switch (type)
                                {
                                    case 0:
                                        break;

                                    case 1:
                                        port.EgressVLANConfiguration = new EgressVLANConfiguration { EgressUntag = true, EgressUntagCount = 1 };
                                        break;

                                    default:
                                        throw new Exception("Unexpected VLANChannels flag");
                                }
                            }
                        }

                        break;
                    }

                default:
                    throw new Exception("Unexpected VLan flag");
            }
        }

        // Mirror/Uplink handling
        private void ParseMonitorConfig(XElement monitorConfigElement)
        {
            // Each valid monitor Port becomes an enabled mirror uplink whose filter passes the
            // listed source ports.
            if (monitorConfigElement == null)
            {
                return;
            }

            var portElements = monitorConfigElement.Descendants("Port");

            // ignore Control

            // ignore compression
            // ignore GpsSync

            // ignore mirror devices
            foreach (var portElement in portElements)
            {
                // Valid 0 skips the entry, 1 processes it, and other values throw.
                var valid = ushort.Parse(portElement.Descendants("Valid").First().Value);
                switch (valid)
                {
                    case 0:
                        continue;

                    case 1:
                        break;

                    default:
                        throw new Exception("Unexpected Port Valid type");
                }

                var channel = ushort.Parse(portElement.Descendants("Channel").First().Value);
                channel++; // Monitor configuration is 0 index based

                var mirrorUplink = new MirrorUplink { Enabled = true };

                string portOrEthChannelRef;
                // A target that is a migrated channel references its Port's id. Otherwise an
                // EthChannel with that physical number is reused, or a new uplink channel is
                // created. The reference can therefore point to a port or to a channel.
                if (mChannelIndexToPortDict.ContainsKey(channel))
                {
                    portOrEthChannelRef = mChannelIndexToPortDict[channel].UniqueId;
                }
                else
                {
                    var ethChannel = GetEthChannel(channel) ?? AddUplinkEthChannel(channel);
                    portOrEthChannelRef = ethChannel.UniqueID;
                }

                mirrorUplink.EthChannelRef = portOrEthChannelRef;

                // Source Channel values are 0-based like the target channel, so they get the same
                // +1 before they are compared with port indices. Sources without a migrated port
                // are dropped from the filter.
                var sourceChannelIndices = portElement.Descendants("Sources").Select(
                    s => int.Parse(s.Descendants("Channel").First().Value) + 1);

                // Keeps only sources that map to a migrated port. Example: sources 0 and 2 become
                // 1 and 3 and select the ports of channels 1 and 3 when present.
                var filterEntries = mChannelIndexToPortDict.Where(pair => sourceChannelIndices.Contains(pair.Key))
                    .Select(
                        pair => new PortReference
                        {
                            PortRef = pair.Value.UniqueId
                        });

                // One pass filter built as an And over a single Or of port references; ToList
                // fixes the set of ports at this point.
                mirrorUplink.Filters.Add(new And
                {
                    PassFilter = true,
                    FilterOperators = new List<FilterOperatorBase>
                    {
                        new Or { Ports = filterEntries.ToList() }
                    }
                });

                // SparePassFilter is false here, unlike the host uplinks added in
                // ConfigureEthernetHost.
                mirrorUplink.SparePassFilter = false;

                mInterfaceConfig.Uplinks.Add(mirrorUplink);
            }
        }

        // Link transparency handling
        private void ParseLinkTransparencyConfig(XElement linkTransparencyConfigElement)
        {
            if (linkTransparencyConfigElement == null)
            {
                return;
            }

            var linkTransparencyElements = linkTransparencyConfigElement.Descendants("Segment");

            // ignore Prolongation

            // ignore MasterChannel
            // ignore SlaveChannel

            // ignore deviceless
            foreach (var element in linkTransparencyElements)
            {
                var index = element.Attribute("index")?.Value;
                if (index == null)
                {
                    throw new InvalidOperationException();
                }

                // The index is the same key as in ParseSegmentConfig, so for switch pairs it is
                // the network index.
                var segmentIndex = int.Parse(index);
                if (!mSegmentIndexToSegments.ContainsKey(segmentIndex))
                {
                    Console.WriteLine(
                        $"Link transparency for Segment {segmentIndex} is ignored since the segment is not present in the migrated configuration.");
                    continue;
                }

                // An unmerged pair has two segments and is skipped; only single switches and
                // merged links get link transparency.
                if (mSegmentIndexToSegments[segmentIndex].Count > 1)
                {
                    continue;
                }

                var segment = mSegmentIndexToSegments[segmentIndex].First();

                var linkTransparencyMode = ushort.Parse(element.Descendants("Mode").First().Value);
                // Mode 0 turns link transparency off, 1 turns it on, and other values throw.
                switch (linkTransparencyMode)
                {
                    case 0:
                        segment.LinkTransparency = false;
                        break;
                    case 1:
                        segment.LinkTransparency = true;
                        break;
                    default:
                        throw new Exception("Unexpected link transparency mode");
                }
            }
        }

        /// <summary>
        /// Example: &lt;Phy index=3&gt; becomes &lt;Phy index="3"&gt;. The pattern applies to every
        /// '=' in the text, element content included, and leaves already quoted values unchanged.
        /// </summary>
        private string FixMalformedXml(string text)
        {
            // The HWC has produces illegal xml under some Environments
            // This is a workaround until the actual error is found
            // Values of xml tags are not longer surrounded by quotation marks
            return mValuesWithoutQuotationMarks.Replace(text, m => "\"" + m.Value + "\"");
        }

        /// <summary>
        /// Starts from autoNeg. Forced codes replace the speed with a fixed value, and the other
        /// codes add one capability. In the full-duplex table, 2 keeps autoNeg and adds
        /// HalfAs100Full, 8 sets _100Full, 6 changes nothing, and an unknown code sets _100Full.
        /// </summary>
        private void SetEthChannelSpeed(EthChannel ethChannel, int phySpeed, bool isFullDuplex)
        {
            ethChannel.Speed = SpeedType.autoNeg;

            if (isFullDuplex)
            {
                switch (phySpeed)
                {
                    case 6: // Auto
                        break;
                    case 1: // 10 Mbit/s
                        ethChannel.AutoNegotiationCapabilities.Add(AutoNegotiationCapability.HalfAs10Full);
                        break;
                    case 7: // 10 Mbit/s forced
                        ethChannel.Speed = SpeedType._10Full;
                        break;
                    case 2: // 100 Mbit/s
                    case 3: // 100 Mbit/s PMA switching
                        ethChannel.AutoNegotiationCapabilities.Add(AutoNegotiationCapability.HalfAs100Full);
                        break;
                    case 8: // 100 Mbit/s forced
                        ethChannel.Speed = SpeedType._100Full;
                        break;
                    case 4: // 1 Gbit/s
                    case 5: // Hardware Default
                        ethChannel.AutoNegotiationCapabilities.Add(AutoNegotiationCapability.HalfAs1000Full);
                        break;
                    case 9: // 1 Gbit/s forced
                        ethChannel.Speed = SpeedType._1000Full;
                        break;
                    default:
                        ethChannel.Speed = SpeedType._100Full;
                        break;
                }
            }
            else
            {
                switch (phySpeed)
                {
                    case 1: // 10 Mbit/s
                        ethChannel.AutoNegotiationCapabilities.Add(AutoNegotiationCapability.HalfAs10Half);
                        break;
                    case 7: // 10 Mbit/s forced
                        ethChannel.Speed = SpeedType._10Half;
                        break;
                    case 2: // 100 Mbit/s
                    case 3: // 100 Mbit/s PMA switching
                        ethChannel.AutoNegotiationCapabilities.Add(AutoNegotiationCapability.HalfAs100Half);
                        break;
                    case 8: // 100 Mbit/s forced
                        ethChannel.Speed = SpeedType._100Half;
                        break;
                    case 4: // 1 Gbit/s
                    case 5: // Hardware Default
                        ethChannel.AutoNegotiationCapabilities.Add(AutoNegotiationCapability.HalfAs1000Half);
                        break;
                    case 9: // 1 Gbit/s forced
                        ethChannel.Speed = SpeedType._1000Half;
                        break;
                    case 6: // Auto
                        break;

                    default:
                        ethChannel.Speed = SpeedType._100Full;
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the network whose segments hold this exact port object; First throws if none does.
        /// The VLAN is added to that network only once.
        /// </summary>
        private void AddVlan(Port port, VLAN vlan)
        {
            var network = AbstractEthCfgs.First(a => a.Segments.SelectMany(s => s.Ports).Any(p => p == port));

            if (!network.VLANs.Contains(vlan))
            {
                network.VLANs.Add(vlan);
            }
        }

        // Utilities
        private void ResetDeviceWideMembers()
        {
            mHasVlanConfig = false;

            mChannelIndexToPortDict.Clear();
            mSegmentIndexToSegments.Clear();
        }

        /// <summary>
        /// For hardware names with this prefix, moves the second switch into a new "Ethernet2"
        /// network. After a bypass merge, the first network holds a single link and nothing is
        /// split.
        /// </summary>
        private void SplitVn5610Network()
        {
            if (!mHwType.HWName.StartsWith("VN5610"))
            {
                return;
            }

            var networkConfig = mHardwareConfiguration.AbstractEthernetConfigurations.First();
            if (networkConfig.Segments.Count != 2)
            {
                return;
            }

            var secondNetworkConfig = new AbstractEthernetConfiguration { NetworkName = "Ethernet2" };
            mHardwareConfiguration.Configurations.Add(secondNetworkConfig);
            var segment = networkConfig.Segments.ElementAt(1);
            networkConfig.Segments.Remove(segment);
            secondNetworkConfig.Segments.Add(segment);
        }

        /// <summary>
        /// Adds a host Ethernet uplink on a fixed physical port for each hardware name, plus a USB
        /// uplink for two of the three types. Other names add nothing.
        /// </summary>
        private void ConfigureEthernetHost()
        {
            switch (mHwType.HWName)
            {
                case "VT6306":
                    ConfigureEthernetHost(9);
                    break;
                case "VN5610":
                case "VN5610A":
                    ConfigureEthernetHost(3);
                    mInterfaceConfig.Uplinks.Add(new USBUplink { Enabled = true, SparePassFilter = true });
                    break;
                case "VN5640":
                    ConfigureEthernetHost(16);
                    mInterfaceConfig.Uplinks.Add(new USBUplink { Enabled = true, SparePassFilter = true });
                    break;
            }
        }

        /// <summary>
        /// The diagnosis channel has no port, so its PortRef is cleared and the uplink refers to
        /// the channel's id.
        /// </summary>
        private void ConfigureEthernetHost(ushort physicalPortNumber)
        {
            var diagEthChannel = AddUplinkEthChannel(physicalPortNumber);
            diagEthChannel.PortRef = null;

            var diagnosisEthernetUplink = new VectorEthernetUplink
            {
                Enabled = true,
                SparePassFilter = true,
                EthChannelRefs = diagEthChannel.UniqueID
            };
            mInterfaceConfig.Uplinks.Add(diagnosisEthernetUplink);
        }

        /// <summary>
        /// Creates an EthChannel with default settings (enabled, TX, auto MDI, autoNeg) and no
        /// port, appends it to the interface config and returns it so the caller can use its id.
        /// </summary>
        private EthChannel AddUplinkEthChannel(ushort physicalPortNumber)
        {
            var newEthChannel = new EthChannel
            {
                PhysicalPortNumber = physicalPortNumber,
                UniqueID = GenerateEthChannelGuid(),
                AdminMode = true,
                Connector = ConnectorType.TX,
                MdiMode = MDIType.AutoCrossing,
                Speed = SpeedType.autoNeg,
                LegacyMode = false
            };
            mInterfaceConfig.EthernetConfiguration.EthChannels.Add(newEthChannel);
            return newEthChannel;
        }

        /// <summary>
        /// Returns the first channel with this physical number, or null. ParseMonitorConfig uses it
        /// so that it does not create a second channel for the same target.
        /// </summary>
        private EthChannel GetEthChannel(ushort physicalPortNumber)
        {
            return mInterfaceConfig.EthernetConfiguration.EthChannels.FirstOrDefault(ch => ch.PhysicalPortNumber == physicalPortNumber);
        }
    }
}
