using FlipTwelve.App.Pages;

namespace FlipTwelve.App;

/// <summary>Route "lobby" holds the lobby; "game" pushes the game table.</summary>
public class AppShell : Shell
{
    public AppShell(LobbyPage lobby)
    {
        Items.Add(new ShellContent { Route = "lobby", Content = lobby });
        Routing.RegisterRoute("game", typeof(GamePage));
    }
}
