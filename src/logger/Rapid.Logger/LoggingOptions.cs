/*
 * Holds per-source log level names bound from the Logging configuration section.
 */
namespace Rapid.Logger
{
    public class LoggingOptions
    {
        public Dictionary<string, string?> LogLevel { get; set; } = [];
    }
}
