/*
 * How serious an Error is: INFO, then WARNING, then ERROR.
 */
namespace Vector.HardwareConfigurator.Plugins
{
    public enum Severity
    {
        INFO,
        WARNING,
        ERROR
    }
}
