var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSerilog().Configure(builder.Configuration).ReadFromAppSettings(builder.Configuration).ToFile().InitLogger(builder);

var app = builder.Build();
app.UseSerilogs();
app.MapGet("/", (ILogger<Program> logger) =>
{
    logger.LogInformation("Hello requested");
    logger.LogDebug("Hello details");
    return "Hello from Rapid.Logger";
});
app.Run();
