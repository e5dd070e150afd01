/*
 * Adds nothing; DynamicVNCreator finds this class by the hardware name VT6306.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class VT6306 : VectorInterfaceConfiguration
    {
    }
}
