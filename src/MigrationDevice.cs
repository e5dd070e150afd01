/*
 * Wraps a hardware configuration for migration and reads the device's identity (type name, index
 * and serial number) from its first interface configuration. Display strings are built from these
 * and from the operation mode and origin. ApplicationName selects which Ethernet application
 * channels are listed, and its setter and the SerialNumber setter raise change notifications for
 * the computed properties that depend on them.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.HardwareConfigurator.Model.AbstractDataModel;
using Vector.HardwareConfigurator.Plugins;

namespace Vector.HardwareConfigurator.Migration
{
  public class MigrationDevice : ObservableObject
  {
    public string VasetOperationMode { get; set; }
    public DateTime VasetLastWrite { get; set; }
    public HardwareConfiguration HardwareConfig { get; set; }
    public string Origin { get; set; }
    public bool IsSelected { get; set; }
    private string mApplicationName;
    public string ApplicationName
    {
      // The getter is private, so the name is readable only inside the class, where it feeds the
      // AppChannels filter.
      private get
      {
        return mApplicationName;
      }
      set
      {
        mApplicationName = value;
        RaisePropertyChanged("AppChannels");
        RaisePropertyChanged("AppChannelsString");
      }
    }
    /// <summary>
    /// First() throws if the configuration has no interface configurations, so this and the other
    /// identity members need at least one.
    /// </summary>
    public string HwName => HardwareConfig.VectorInterfaceConfigurations.First().GetType().Name;
    public int HwIndex => HardwareConfig.VectorInterfaceConfigurations.First().HwIndex;
    public string DisplayName => HwName + " (" + SerialNumberDisplay + ") " + VasetOperationMode;
    public string DisplayNameOrigin => DisplayName + ": " + Origin;
    public string SerialNumberDisplay
    {
      get
      {
        // A value of -1 means the serial is unknown; otherwise D6 pads to six digits, so 1234
        // becomes "001234".
        if (SerialNumber != -1)
          return SerialNumber.ToString("D6");
        else
          return "S/N Unknown";
      }

    }
    public bool IsLegacyOperationMode => VasetOperationMode == MigrationService.LEGACY_OPERATION_MODE;
    public bool IsVn5610 => HardwareConfig.VectorInterfaceConfigurations.First().GetType().Name.StartsWith("VN5610");
    public bool IsVT6306 => HardwareConfig.VectorInterfaceConfigurations.First().GetType().Name.StartsWith("VT6306");

    public IEnumerable<ApplicationChannel> AppChannels
    {
      get
      {
        // This is rebuilt on every read. It flattens channels across all Ethernet configurations
        // and segments and keeps those whose ApplicationName matches.
        return HardwareConfig.AbstractEthernetConfigurations.SelectMany(cfg => cfg.Segments.SelectMany(s => s.ApplicationChannels)).Where(ch => ch.ApplicationName == ApplicationName);
      }
    }
    public string AppChannelsString
    {
      get
      {
        // This check is needed because Aggregate without a seed throws on an empty sequence.
        if (!AppChannels.Any())
          return "None";

        // For example, channels 1 and 3 give "1, 3".
        return AppChannels.Select(ch => ch.ChannelNumber).Aggregate((a, b) => a + ", " + b);
      }
    }
    public int SerialNumber
    {
      get { return HardwareConfig.VectorInterfaceConfigurations.First().SerialNumber; }
      set
      {
        HardwareConfig.VectorInterfaceConfigurations.First().SerialNumber = value;
        // These names embed the serial number, so they are refreshed whenever the serial changes.
        RaisePropertyChanged("SerialNumberDisplay");
        RaisePropertyChanged("DisplayName");
        RaisePropertyChanged("DisplayNameOrigin");
      }
    }
    public List<Error> Issues { get; set; } = new List<Error>();

    public MigrationDevice(HardwareConfiguration config)
    {
      HardwareConfig = config;
    }

    public MigrationDevice DeepCopy()
    {
      // MemberwiseClone copies fields shallowly, so Issues gets a new list, though it still holds
      // the same Error objects, and HardwareConfig is replaced by its own DeepCopy.
      var copy = (MigrationDevice)this.MemberwiseClone();
      copy.Issues = new List<Error>(this.Issues);
      copy.HardwareConfig = this.HardwareConfig.DeepCopy();

      return copy;
    }
  }
}
