/*
 * An uplink with no settings beyond those of UplinkBase.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class USBUplink : UplinkBase
    {
    }
}
