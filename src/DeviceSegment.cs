/*
 * Pairs a migration device with a segment name; the constructor sets both, and both stay writable.
 */
namespace Vector.HardwareConfigurator.Migration
{
    public class DeviceSegment
    {
        public DeviceSegment(MigrationDevice device, string segmentName)
        {
            Device = device;
            SegmentName = segmentName;
        }

        public MigrationDevice Device { get; set; }
        public string SegmentName { get; set; }
    }
}
