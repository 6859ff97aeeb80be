/*
 * Tests the Serilog setup extensions end to end. Each test builds a logger that writes to a file
 * in its own random temp folder and logs a few events. It then flushes the static Log and reads
 * the single file to check which messages passed the level filters and how they look. Because Log
 * is shared global state, ReadLog must run after all logging, since it closes the logger.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using Xunit;

namespace Rapid.Logger.Tests
{
    public class SerilogConfigurationTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own random
        /// folder and never sees another test's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The dash before the extension is where the daily file name gains its eight-digit date,
        /// as the daily-file test checks.
        /// </summary>
        private string LogPath => Path.Combine(_folder, "log-.txt");

        private string ReadLog()
        {
            // Closing the static logger first writes buffered events and releases the file; Single
            // throws if the folder holds zero files or several.
            Log.CloseAndFlush();
            return File.ReadAllText(Directory.GetFiles(_folder).Single());
        }

        private static IConfiguration Settings(Dictionary<string, string> entries) =>
            new ConfigurationBuilder().AddInMemoryCollection(entries).Build();

        private static Serilog.ILogger From(string sourceContext) => Log.ForContext("SourceContext", sourceContext);

        [Fact]
        public void Configure_MakesLogLevelsPrefixOverrides_ReadsTraceAndCritical_EnrichesFromLogContext()
        {
            // The assertions below show that Trace maps to Verbose, Critical to Fatal, and None to
            // nothing at all. Keys work as source-context prefixes, so Rapid covers Rapid.Jobs.
            // The blank Hangfire value must not stop Configure from succeeding.
            var settings = Settings(new() { ["Logging:LogLevel:Rapid"] = "Trace", ["Logging:LogLevel:Microsoft"] = "Critical", ["Logging:LogLevel:System"] = "None", ["Logging:LogLevel:Hangfire"] = "" });
            new LoggerConfiguration().Configure(settings).ToFile(LogPath).InitLogger();

            From("Rapid.Jobs").Verbose("rapid verbose");
            From("Microsoft.Hosting").Error("microsoft error");
            From("Microsoft.Hosting").Fatal("microsoft fatal");
            From("System.Net").Fatal("system fatal");
            // The pushed property fills the template only if the logger is enriched from
            // LogContext.
            using (LogContext.PushProperty("User", "alice"))
                Log.Information("done by {User}");

            var log = ReadLog();
            Assert.Contains("rapid verbose", log);
            Assert.DoesNotContain("microsoft error", log);
            Assert.Contains("microsoft fatal", log);
            Assert.DoesNotContain("system fatal", log);
            Assert.Contains("done by alice", log);
        }

        [Fact]
        public void Configure_WithoutLogLevels_AppliesBuiltInDefaults()
        {
            // With no LogLevel entries, the defaults must drop Information from the default
            // context but keep Verbose from a RapidApp source.
            new LoggerConfiguration().Configure(Settings(new())).ToFile(LogPath).InitLogger();

            Log.Information("default information");
            From("RapidApp.Api.Orders").Verbose("api verbose");

            var log = ReadLog();
            Assert.DoesNotContain("default information", log);
            Assert.Contains("api verbose", log);
        }

        [Fact]
        public void ReadFromAppSettings_AppliesSerilogSection()
        {
            // Only the Serilog section sets the level here, so dropping Information shows that
            // ReadFromAppSettings applied it.
            var settings = Settings(new() { ["Serilog:MinimumLevel:Default"] = "Error" });
            new LoggerConfiguration().ReadFromAppSettings(settings).ToFile(LogPath).InitLogger();

            Log.Information("information");
            Log.Error("error");

            var log = ReadLog();
            Assert.DoesNotContain("information", log);
            Assert.Contains("error", log);
        }

        [Fact]
        public void ToFile_WritesDailyFile_FromGivenLevel_InTemplate()
        {
            // The logger itself allows Verbose, so a missing Debug event shows that the sink's own
            // Information minimum filtered it.
            new LoggerConfiguration().MinimumLevel.Verbose().ToFile(LogPath, LogEventLevel.Information).InitLogger();

            Log.Debug("below");
            Log.Information("kept");

            var log = ReadLog();
            Assert.Matches(@"log-\d{8}\.txt$", Directory.GetFiles(_folder).Single());
            // The whole file must be one line: a local timestamp with milliseconds and offset, the
            // three-letter level, the message and a newline.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} [+-]\d\d:\d\d \[INF\] kept\r?\n$", log);
        }

        [Fact]
        public void AddSerilog_ThenInitLogger_LogsThroughServiceProvider()
        {
            var services = new ServiceCollection();
            // Resolving ILogger<T> from the built provider checks that AddSerilog routes Microsoft
            // logging into the logger set up by InitLogger.
            services.AddSerilog().ToFile(LogPath).InitLogger();

            using (var provider = services.BuildServiceProvider())
                provider.GetRequiredService<ILogger<SerilogConfigurationTests>>().LogInformation("from services");

            Assert.Contains("from services", ReadLog());
        }

        [Fact]
        public async Task InitLoggerWithBuilder_AndUseSerilogs_LogWebHostAndRequests()
        {
            var builder = WebApplication.CreateBuilder();
            // The test server runs requests in memory, so no real port is opened.
            builder.WebHost.UseTestServer();
            new LoggerConfiguration().ToFile(LogPath).InitLogger(builder);
            var app = builder.Build();
            app.UseSerilogs();
            app.MapGet("/", (ILogger<SerilogConfigurationTests> logger) => logger.LogInformation("endpoint hit"));

            await app.StartAsync();
            await app.GetTestClient().GetAsync("/");
            await app.StopAsync();

            var log = ReadLog();
            Assert.Contains("endpoint hit", log);
            // This line comes from the request logging that UseSerilogs adds, not from the
            // endpoint itself.
            Assert.Contains("HTTP GET / responded 200", log);
        }
    }
}
