/*
 * Checks that AppLogger.GetLogLevel maps the LogLevel setting to an NLog level regardless of
 * letter case. An unknown name such as verbose falls back to Info.
 */
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Properties;
using Dranetia.VideoXpertStentofonIntegration.StentofonManager.Utilities;
using NLog;
using Xunit;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.Tests
{
    /// <summary>
    /// The log level that the LogLevel setting selects.
    /// </summary>
    public class AppLoggerTests
    {
        [Theory]
        [InlineData("TRACE", "Trace")]
        [InlineData("Debug", "Debug")]
        [InlineData("info", "Info")]
        [InlineData("wArN", "Warn")]
        [InlineData("Error", "Error")]
        [InlineData("FATAL", "Fatal")]
        [InlineData("verbose", "Info")]
        public void GetLogLevelReadsTheSettingInAnyCase(string setting, string expected)
        {
            // Settings.Default is shared, so the value is saved here and restored in finally. This
            // keeps later tests on the original level even when the assertion fails.
            string saved = Settings.Default.LogLevel;
            Settings.Default["LogLevel"] = setting;
            try
            {
                Assert.Equal(LogLevel.FromString(expected), AppLogger.GetLogLevel());
            }
            finally
            {
                Settings.Default["LogLevel"] = saved;
            }
        }
    }
}
