// Stand-in for the backoffice REST API server that ePOSTerminal talks to (it can't be had here):
// an ASP.NET Core minimal API on http://127.0.0.1:5080 (another address with --urls) that answers every
// route ApiService calls (LorlaNex.Services.ApiPoti) from in-memory data loaded from seed.json.
// Start: dotnet run --project stubs/Backoffice   (demo login: demo@eposterminal.si / demo123)
using Backoffice;

var url = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5080";
var (app, naslov) = await BackofficeServer.StartAsync(url);
Console.WriteLine($"Backoffice stand-in posluša na {naslov} (Ctrl+C za konec).");
await app.WaitForShutdownAsync();
