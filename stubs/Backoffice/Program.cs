// Stand-in for the backoffice REST API server that ePOSTerminal talks to (it can't be had here):
// an ASP.NET Core minimal API on http://127.0.0.1:5080 (another address with --urls) that answers every
// route ApiService calls (LorlaNex.Services.ApiPoti) from in-memory data loaded from seed.json.
// Start: dotnet run --project stubs/Backoffice   (demo login: demo@eposterminal.si / demo123)
// Issued tokens are kept in --tokens FILE (default tokens.json beside the program) and outlive a restart.
using Backoffice;

var nastavitve = new ConfigurationBuilder().AddCommandLine(args).Build();
var url = nastavitve["urls"] ?? "http://127.0.0.1:5080";
var (app, naslov) = await BackofficeServer.StartAsync(url, tokeniPot: nastavitve["tokens"] ?? Path.Combine(AppContext.BaseDirectory, "tokens.json"));
Console.WriteLine($"Backoffice stand-in posluša na {naslov} (Ctrl+C za konec).");
await app.WaitForShutdownAsync();
