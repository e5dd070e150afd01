/*
 * One segment of an Ethernet network, holding its ports and the application channels it serves.
 * ApplicationChannel compares by name and number, so a tool channel matches the same channel read
 * from a device file.
 */
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class Segment
    {
        public string Name { get; set; }
        public SegmentEnumType SegmentType { get; set; }
        public List<Port> Ports { get; set; } = new List<Port>();
        public List<ApplicationChannel> ApplicationChannels { get; set; } = new List<ApplicationChannel>();
        public bool LinkTransparency { get; set; }
        public SegmentBypassMode BypassMode { get; set; }
    }
}
