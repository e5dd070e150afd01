/*
 * Value of IngressVLANConfiguration.DoubleTaggingTPID; names that would start with a digit carry
 * an underscore.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum TPIDType
    {
        DotQ,
        _88A8,
        _9100
    }
}
