// Stand-ins for the servers MiriTor talks to, so that it runs here: a working replacement of the
// three exchanges' REST APIs (Binance futures, ByBit v5, OKX v5), and plain stand-ins for the
// MiriTor account server, the news feed and the update feed. Start it with
//   dotnet run --project stubs/Servers -- --urls http://127.0.0.1:8000
Servers.Build(args).Run();

public static class Servers
{
    /// <summary>The app with every stand-in mapped; its files are read beside the program.</summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
        Exchanges.Map(app);
        Account.Map(app);
        Feeds.Map(app);
        return app;
    }
}
