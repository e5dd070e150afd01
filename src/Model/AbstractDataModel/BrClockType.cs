/*
 * Value of EthChannel.MasterSlave, which is nullable, so a channel may have none.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum BrClockType
    {
        master1,
        master2,
        Slave
    }
}
