/*
 * Builds the app's service container. The server address and the saved seat are file-backed and
 * share one folder under local application data. The gateway, dispatcher, lobby and shell are
 * single instances, while each game page and its GameViewModel are made fresh on every resolve.
 */
using FlipTwelve.App.Pages;
using FlipTwelve.Client.Api;
using FlipTwelve.Client.Session;
using FlipTwelve.Client.ViewModels;

namespace FlipTwelve.App;

public static class MauiProgram
{
    public static readonly Uri DefaultServer = new("http://localhost:5080/");

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // The server address and the saved seat are kept in the app's own data folder.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FlipTwelve");
        builder.Services.AddSingleton<IServerAddress>(new FileServerAddress(folder, DefaultServer));
        builder.Services.AddSingleton<ISessionStore>(new FileSessionStore(folder));
        // Every IGameGateway resolved is this one instance, so a Session set through it is the one
        // each GameViewModel reads.
        builder.Services.AddSingleton<IGameGateway, HttpGameGateway>();
        builder.Services.AddSingleton<IUiDispatcher, MainThreadDispatcher>();
        builder.Services.AddSingleton<LobbyViewModel>();
        builder.Services.AddTransient<GameViewModel>();
        builder.Services.AddSingleton<LobbyPage>();
        // A transient page means every navigation to the "game" route gets a new page and a new
        // GameViewModel.
        builder.Services.AddTransient<GamePage>();
        builder.Services.AddSingleton<AppShell>();
        return builder.Build();
    }
}
