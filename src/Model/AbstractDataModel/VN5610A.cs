/*
 * Adds nothing; DynamicVNCreator finds this class by the hardware name VN5610A.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class VN5610A : VectorInterfaceConfiguration
    {
    }
}
