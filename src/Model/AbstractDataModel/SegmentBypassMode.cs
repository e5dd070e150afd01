/*
 * Value of Segment.BypassMode; a new segment defaults to No.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum SegmentBypassMode
    {
        No,
        ForwardActive,
        ReverseActive,
        ReverseAuto
    }
}
