// Starts a web app that sets up Serilog logging from configuration and a daily file, then answers
// GET / with a greeting.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSerilog().Configure(builder.Configuration).ReadFromAppSettings(builder.Configuration).ToFile().InitLogger(builder);

var app = builder.Build();
app.UseSerilogs();
app.MapGet("/", (ILogger<Program> logger) =>
{
    logger.LogInformation("Hello requested");
    return "Hello from Rapid.Logger";
});
app.Run();
