using FlipTwelve.Client.Api;
using FlipTwelve.Client.Session;
using FlipTwelve.Client.ViewModels;
using FlipTwelve.Server;
using Microsoft.AspNetCore.Builder;

namespace FlipTwelve.Tests;

/// <summary>The stand-in server, started in-process on a free loopback port for all tests of the collection.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication? _app;

    public Uri Address { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _app = GameServer.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        Address = new Uri(_app.Urls.First() + "/");
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();

    public static string NewFolder() => Directory.CreateTempSubdirectory("flip12-").FullName;

    /// <summary>A player's client: gateway, saved seat and address in a folder of its own.</summary>
    public (LobbyViewModel Lobby, HttpGameGateway Gateway, FileSessionStore Sessions) Client(Uri? address = null, string? folder = null)
    {
        folder ??= NewFolder();
        var server = new FileServerAddress(folder, address ?? Address);
        var gateway = new HttpGameGateway(server);
        var sessions = new FileSessionStore(folder);
        return (new LobbyViewModel(gateway, ImmediateDispatcher.Instance, server, sessions), gateway, sessions);
    }

    public static string Code() => Guid.NewGuid().ToString("N")[..8];
}

[CollectionDefinition(nameof(ServerFixture))]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>;
