namespace Vector.HardwareConfigurator.Plugins
{
    public interface IPluginApiService
    {
        /// <summary>
        /// The hardware type that a settings file's Hwtype number stands for.
        /// </summary>
        IHWType GetHWType(int hwType);
    }
}
