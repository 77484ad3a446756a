namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities
{
    /// <summary>
    /// Default settings object; a new instance starts at trace, not at the Info fallback AppLogger
    /// uses.
    /// </summary>
    public class StentofonManagerConfiguration
    {
        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        /// <value>The log level.</value>
        public string LogLevel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StentofonManagerConfiguration"/> class.
        /// </summary>
        public StentofonManagerConfiguration()
        {
            // Lowercase to match Constants.LogLevelTrace.
            LogLevel = "trace";
        }
    }
}
