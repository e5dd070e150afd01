/*
 * A hardware type's name and number, as IPluginApiService.GetHWType returns them.
 */
namespace Vector.HardwareConfigurator.Plugins
{
    public interface IHWType
    {
        string HWName { get; }
        uint HWType { get; }
    }
}
