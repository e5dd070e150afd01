/*
 * Adds nothing; DynamicVNCreator finds this class by the hardware name VN5640.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class VN5640 : VectorInterfaceConfiguration
    {
    }
}
