namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// Common base of what a HardwareConfiguration holds: interface configurations and Ethernet
    /// networks.
    /// </summary>
    public abstract class ConfigurationBase
    {
    }
}
