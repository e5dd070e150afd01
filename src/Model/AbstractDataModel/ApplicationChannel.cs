namespace Vector.HardwareConfigurator.Model.AbstractDataModel
{
    /// <summary>
    /// A channel of a tool application. Two channels are equal when name and number are equal, so
    /// channels read from different files match.
    /// </summary>
    public class ApplicationChannel
    {
        public string ApplicationName { get; set; }
        public string ChannelNumber { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ApplicationChannel other
                   && ApplicationName == other.ApplicationName
                   && ChannelNumber == other.ChannelNumber;
        }

        public override int GetHashCode()
        {
            return ((ApplicationName?.GetHashCode() ?? 0) * 397) ^ (ChannelNumber?.GetHashCode() ?? 0);
        }
    }
}
