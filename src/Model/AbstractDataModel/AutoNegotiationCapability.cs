/*
 * Values of EthChannel.AutoNegotiationCapabilities; XmlSerializer writes each one by its member
 * name.
 */
namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public enum AutoNegotiationCapability
    {
        HalfAs10Full,
        HalfAs100Full,
        HalfAs1000Full,
        HalfAs10Half,
        HalfAs100Half,
        HalfAs1000Half
    }
}
