/*
 * Stand-in for the backend server, which can't be had here: a relay between one desktop and its
 * web clients by session key, over the desktop hub (/hubs/desktop) and the web hub (/hubs/web),
 * plus the health check. Everything it answers comes from what the peers sent. It binds to
 * 127.0.0.1 on the port given as its only argument.
 */
using CaltaVo.StandInBackend;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddSingleton<Sessions>();
builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = 16 * 1024 * 1024);

var app = builder.Build();
app.MapGet("/api/system/healthcheck", () => "OK");
app.MapHub<DesktopHub>("/hubs/desktop");
app.MapHub<WebHub>("/hubs/web");
app.Run();
