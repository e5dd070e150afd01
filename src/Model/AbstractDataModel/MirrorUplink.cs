namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    public class MirrorUplink : UplinkBase
    {
        /// <summary>
        /// The UniqueId of a port, or the UniqueID of an EthChannel, that receives the mirrored
        /// traffic.
        /// </summary>
        public string EthChannelRef { get; set; }
    }
}
