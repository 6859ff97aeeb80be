/*
 * Sets up Serilog through chained extension methods: AddSerilog registers the logging provider and
 * returns a fresh LoggerConfiguration, then Configure, ReadFromAppSettings and ToFile add settings
 * to it, and InitLogger builds it into the static Log.Logger, optionally attaching it to the web
 * host. The provider reads that static logger, so InitLogger must run before log output is
 * expected.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Rapid.Logger;
using Serilog;
using Serilog.Events;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SerilogConfiguration
    {
        private static string ConnectionString { get; set; }

        public static LoggerConfiguration AddSerilog(this IServiceCollection services)
        {
            // A null logger makes the provider write through the static Log.Logger; true disposes
            // it along with the provider.
            services.AddLogging(loggingBuilder =>
                loggingBuilder.AddSerilog(null, true));
            return new LoggerConfiguration();
        }


        public static LoggerConfiguration Configure(
           this LoggerConfiguration loggerConfiguration
           , IConfiguration configuration)
        {
            var logOptions = new LoggingOptions();
            // Fills LogLevel from the Logging:LogLevel keys; when none are found, the defaults
            // below apply instead.
            configuration.Bind("Logging", logOptions);
            if (logOptions.LogLevel.Count == 0)
            {
                logOptions.LogLevel.Add("Default", Enum.GetName(LogEventLevel.Warning));
                logOptions.LogLevel.Add("System", Enum.GetName(LogEventLevel.Warning));
                logOptions.LogLevel.Add("Microsoft", Enum.GetName(LogEventLevel.Warning));
                logOptions.LogLevel.Add("Hangfire", Enum.GetName(LogEventLevel.Information));
                logOptions.LogLevel.Add("Rapid", Enum.GetName(LogEventLevel.Information));
                logOptions.LogLevel.Add("RapidApp.Api", Enum.GetName(LogEventLevel.Verbose));
            }

            foreach (var prefix in logOptions.LogLevel.Where(l => !string.IsNullOrEmpty(l.Value)))
            {
                // Maps Microsoft level names to Serilog ones, e.g. "Trace" to Verbose and
                // "Critical" to Fatal, while "None" switches the source off. Other values must
                // match a LogEventLevel name exactly, because Enum.Parse here is case-sensitive
                // and throws on anything else, such as "warning".
                var value = prefix.Value == "Trace" ? "Verbose" : prefix.Value == "Critical" ? "Fatal" : prefix.Value;
                var level = value == "None" ? LevelAlias.Off : Enum.Parse<LogEventLevel>(value);
                // "Default" sets the global minimum; every other key overrides the level for
                // sources whose context starts with it, e.g. "Microsoft".
                if (prefix.Key == "Default")
                    loggerConfiguration.MinimumLevel.Is(level);
                else
                    loggerConfiguration.MinimumLevel.Override(prefix.Key, level);
            }

            return loggerConfiguration.Enrich.FromLogContext();
        }



        public static LoggerConfiguration ReadFromAppSettings(
           this LoggerConfiguration loggerConfiguration
           , IConfiguration configuration)
        {
            return loggerConfiguration.ReadFrom.Configuration(configuration: configuration);
        }


        public static LoggerConfiguration ToFile(this LoggerConfiguration configuration,
                                                     string filePath = "logs/log-.txt",
                                                     LogEventLevel logEventLevel = LogEventLevel.Verbose)
        {
            return configuration.WriteTo
                .File(path: Path.GetFullPath(filePath),
                      restrictedToMinimumLevel: logEventLevel,
                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                      formatProvider: null,
                      fileSizeLimitBytes: 1073741824L,
                      levelSwitch: null,
                      buffered: false,
                      shared: true,
                      flushToDiskInterval: TimeSpan.FromSeconds(10),
                      rollingInterval: RollingInterval.Day,
                      rollOnFileSizeLimit: false,
                      retainedFileCountLimit: 31,
                      encoding: null,
                      hooks: null,
                      retainedFileTimeLimit: null);
        }


        public static void InitLogger(this LoggerConfiguration loggerConfiguration,
            WebApplicationBuilder? builder = null)
        {
            Log.Logger = loggerConfiguration.CreateLogger();

            if (builder is not null)
                builder.Host.UseSerilog(Log.Logger, true);
        }

        public static void UseSerilogs(this IApplicationBuilder app)
        {
            // Writes one summary event per HTTP request for middleware registered after this call.
            app.UseSerilogRequestLogging();
        }
    }
}
