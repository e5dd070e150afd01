/*
 * Value of Segment.SegmentType; a new segment defaults to Switch.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum SegmentEnumType
    {
        Switch,
        Link
    }
}
