/*
 * Declares no members, so any class implements it without code.
 */
namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public interface IPersistencyService
    {
    }
}
