/*
 * Groups migration devices under a source string; the device collection starts empty and raises
 * change notifications.
 */
using System.Collections.ObjectModel;

namespace Vector.HardwareConfigurator.Migration
{
    public class DeviceSource
    {
        public string Source { get; set; }
        public ObservableCollection<MigrationDevice> Devices { get; set; } = new ObservableCollection<MigrationDevice>();
    }
}
