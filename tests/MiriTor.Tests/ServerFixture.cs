using Microsoft.AspNetCore.Builder;
using Shared.interfaces;
using Xunit;

namespace MiriTor.Tests;

/// <summary>Settings held in memory, as AppDataStorage holds them.</summary>
public class Settings : Dictionary<string, string>, ISettingStorage
{
    public string Get(string key) => this[key];

    public bool Set(string key, string value)
    {
        this[key] = value;
        return true;
    }
}

/// <summary>The stand-in servers of stubs/Servers, on a free port of this machine.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public WebApplication App { get; } = Servers.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);

    public string Url => App.Urls.First();

    public Task InitializeAsync() => App.StartAsync();

    public Task DisposeAsync() => App.StopAsync();

    /// <summary>Every address pointed at the stand-ins, with the keys they accept.</summary>
    public Settings NewSettings() => new()
    {
        ["Url"] = Url, ["Url_ByBit"] = Url, ["Url_OKX"] = Url,
        ["APIKey_Binance_Futures"] = "binance-key", ["APISecret_Binance_Futures"] = "binance-secret",
        ["APIKey_ByBit"] = "bybit-key", ["APISecret_ByBit"] = "bybit-secret",
        ["APIKey_OKX"] = "okx-key", ["APISecret_OKX"] = "okx-secret", ["passPhrase"] = "okx-passphrase"
    };
}
