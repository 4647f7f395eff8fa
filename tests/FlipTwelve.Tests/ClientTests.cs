/*
 * Drives the client view models against the in-process server shared by the ServerFixture
 * collection. The tests cover an unreachable address, the server's refusals surfacing as German
 * error texts, and how taps on slots and the discard pile depend on the phase. Each test builds
 * fresh clients, each with its own folder and a random secret code, so tests do not share games.
 */
using FlipTwelve.Client.Api;
using FlipTwelve.Client.ViewModels;
using FlipTwelve.CardArt;

namespace FlipTwelve.Tests;

[Collection(nameof(ServerFixture))]
public class ClientTests(ServerFixture server)
{
    /// <summary>
    /// Create and join both read PlayerName and SecretCode, so those are set first; a refusal lands
    /// in ErrorMessage instead of throwing, which the assertions below rely on.
    /// </summary>
    private static async Task Enter(LobbyViewModel lobby, string name, string code, bool create)
    {
        lobby.PlayerName = name;
        lobby.SecretCode = code;
        await (create ? lobby.CreateGameCommand : lobby.JoinGameCommand).ExecuteAsync(null);
    }

    [Fact]
    public async Task An_unreachable_server_becomes_a_message_not_an_exception()
    {
        // The test relies on nothing listening on loopback port 9, so the lobby never gets a
        // session and a later send reports failure.
        var (lobby, gateway, _) = server.Client(new Uri("http://127.0.0.1:9/"));

        await Enter(lobby, "Anna", "abcd", create: true);

        Assert.False(lobby.HasJoined);
        Assert.Contains("nicht erreichbar", lobby.ErrorMessage);
        Assert.Null(gateway.Session);
        Assert.False((await gateway.SendAsync(GameAction.Draw)).Success);
    }

    [Fact]
    public async Task The_servers_refusals_show_as_messages()
    {
        var code = ServerFixture.Code();
        var (host, _, _) = server.Client();
        await Enter(host, "Anna", code, create: true);
        var (other, otherGateway, _) = server.Client();

        await Enter(other, "Ben", code, create: true);
        Assert.Equal("Dieser Secret Code ist schon vergeben.", other.ErrorMessage);
        await Enter(other, "Ben", "nirgends", create: false);
        Assert.Equal("Zu diesem Secret Code gibt es keine Partie.", other.ErrorMessage);
        await Enter(other, "Ben", code, create: false);
        // Once the host starts, the lobby phase is over, so Cem's join with a valid code is
        // refused.
        await host.StartGameCommand.ExecuteAsync(null);
        var (late, _, _) = server.Client();
        await Enter(late, "Cem", code, create: false);
        Assert.Equal("Das geht gerade nicht.", late.ErrorMessage);
        Assert.False(late.HasJoined);

        // Built on Ben's gateway, which holds his seat; NextRound is refused because the first
        // round has only just begun.
        var game = new GameViewModel(otherGateway, ImmediateDispatcher.Instance);
        await game.LoadAsync();
        await game.NextRoundCommand.ExecuteAsync(null);
        Assert.Equal("Das geht gerade nicht.", game.ErrorMessage);
    }

    [Fact]
    public async Task A_tap_does_what_the_phase_allows()
    {
        var code = ServerFixture.Code();
        var (_, hostGateway, _) = server.Client();
        var (_, guestGateway, _) = server.Client();
        await hostGateway.CreateGameAsync(code, "Anna");
        await guestGateway.JoinGameAsync(code, "Ben");
        await hostGateway.SendAsync(GameAction.Start);
        var anna = new GameViewModel(hostGateway, ImmediateDispatcher.Instance);
        var ben = new GameViewModel(guestGateway, ImmediateDispatcher.Instance);
        foreach (var game in new[] { anna, ben })
        {
            await game.LoadAsync();
            await game.MyBoard!.Slots[0].TapCommand.ExecuteAsync(null);
            await game.MyBoard!.Slots[1].TapCommand.ExecuteAsync(null);
        }
        // Anna's view was loaded before Ben's reveals decided who starts, so it is reloaded before
        // IsOnTurn picks the mover.
        await anna.LoadAsync();
        var mover = anna.MyBoard!.IsOnTurn ? anna : ben;

        // Before drawing, a tap on my own slot does nothing.
        await mover.MyBoard!.Slots[2].TapCommand.ExecuteAsync(null);
        Assert.Equal(CardImages.Back, mover.MyBoard!.Slots[2].ImageSource);
        // The first tap takes the top discard into hand; the second switches to choosing a slot to
        // reveal, which a card from the discard pile may not do, hence the error on slot 3.
        await mover.TapDiscardPileCommand.ExecuteAsync(null);
        Assert.Equal(CardImages.Front(mover.DrawnCardValue!.Value), mover.DrawnCardImage);
        await mover.TapDiscardPileCommand.ExecuteAsync(null);
        Assert.True(mover.IsChoosingCardToReveal);
        await mover.MyBoard!.Slots[3].TapCommand.ExecuteAsync(null);
        Assert.Equal("Eine Karte vom Ablagestapel musst du einsetzen.", mover.ErrorMessage);
        mover.CancelChoosingCommand.Execute(null);
        Assert.False(mover.IsChoosingCardToReveal);
    }
}
