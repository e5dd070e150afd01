/*
 * Value of EthChannel.Speed; a new channel defaults to autoNeg.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum SpeedType
    {
        autoNeg,
        _10Full,
        _100Full,
        _1000Full,
        _10Half,
        _100Half,
        _1000Half
    }
}
