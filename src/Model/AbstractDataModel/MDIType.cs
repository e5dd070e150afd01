/*
 * Value of EthChannel.MdiMode; a new channel defaults to AutoCrossing.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum MDIType
    {
        AutoCrossing,
        MDI,
        MDIX
    }
}
