namespace Vector.HardwareConfigurator.Plugins
{
    /// <summary>
    /// One issue found while migrating or merging a device.
    /// </summary>
    public class Error
    {
        public Error(Severity severity, string errorText)
        {
            Severity = severity;
            ErrorText = errorText;
        }

        public Severity Severity { get; }
        public string ErrorText { get; }
    }
}
