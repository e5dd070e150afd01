/*
 * Value of EthChannel.Connector; a new channel defaults to the first member, TX.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum ConnectorType
    {
        TX,
        FX,
        FTx
    }
}
