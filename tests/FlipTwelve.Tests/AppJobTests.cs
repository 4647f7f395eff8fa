/*
 * Drives each job of the app end to end. Anna acts through the headless app by reading its text
 * screen and tapping numbered elements through AppDriver, while the other players act through
 * gateways or lobby view models from server.Client(). Every test belongs to the server fixture's
 * collection, so they run one after another against one server, and each takes a code from
 * ServerFixture.Code(). The helpers build on each other: Started hosts and starts a game, MyTurn
 * plays the initial reveals until Anna is to move, and PlayRound finishes a round through gateways
 * alone. Anna's slots are counted from the end of AppDriver.TapAreas(), because her twelve slots
 * come last.
 */
using FlipTwelve.Client.Api;
using FlipTwelve.Client.Session;
using FlipTwelve.Client.ViewModels;
using FlipTwelve.Engine.State;
using FlipTwelve.Engine.Views;

namespace FlipTwelve.Tests;

/// <summary>One test per job, through the real app under the host stand-in, against the stand-in server.</summary>
[Collection(nameof(ServerFixture))]
public class AppJobTests(ServerFixture server)
{
    [Fact]
    public void Job01_create_a_game()
    {
        var app = AppDriver.Start(server.Address);
        var code = ServerFixture.Code();

        // Name and code are padded with spaces. Anna is alone at the table, so she is the host and
        // the start button is shown locked with "(gesperrt)".
        var screen = app.Enter("  Anna ", $" {code} ");

        Assert.Contains("Anna", screen);
        Assert.Contains("(du)", screen);
        Assert.Contains("Gastgeber", screen);
        Assert.Contains("<Spiel starten> (gesperrt)", screen);
    }

    [Fact]
    public async Task Job05_resume_a_saved_seat_or_drop_it_quietly()
    {
        var code = ServerFixture.Code();
        var (_, bea, _) = server.Client();
        await bea.CreateGameAsync(code, "Bea");
        var (_, anna, _) = server.Client();
        await anna.JoinGameAsync(code, "Anna");

        // Bea hosts and Anna joins through plain gateways. The app then starts with Anna's seat
        // already saved in its folder, so it must resume into that lobby as Anna ("(du)") without
        // any typing.
        var app = AppDriver.Start(server.Address, folder => new FileSessionStore(folder).Save(anna.Session!, server.Address));
        app.Until("Code: " + code, "Bea", "Anna", "(du)", "Warte auf den Gastgeber");

        // This is the same game and player, but with a token the server never issued. The
        // restarted app, whose start also disconnects the first app, cannot resume it. It falls
        // back to name entry and deletes the saved seat, so Load gives null for that address.
        var lost = anna.Session! with { Token = "vergessen" };
        var restarted = AppDriver.Start(server.Address, folder => new FileSessionStore(folder).Save(lost, server.Address));
        var screen = restarted.Until("Dein Name");
        Assert.DoesNotContain("Code:", screen);
        Assert.Null(new FileSessionStore(restarted.Folder).Load(server.Address));
    }

    /// <summary>
    /// Fetches a seat's current view by resuming the gateway's own session; the ! assumes that the
    /// resume succeeds.
    /// </summary>
    private static async Task<GameView> View(IGameGateway gateway) => (await gateway.ResumeAsync(gateway.Session!)).Value!.View;

    /// <summary>
    /// Plays a second player through a lobby view model rather than the app, so tests can watch its
    /// Players list and its GameStarted event.
    /// </summary>
    private async Task<LobbyViewModel> Lobby(string name, string code, bool create)
    {
        var (lobby, _, _) = server.Client();
        lobby.PlayerName = name;
        lobby.SecretCode = code;
        await (create ? lobby.CreateGameCommand : lobby.JoinGameCommand).ExecuteAsync(null);
        return lobby;
    }

    /// <summary>Anna in the app hosts, the others join through gateways of their own, Anna starts.</summary>
    private async Task<(AppDriver App, IGameGateway Bea, string Code)> Started(string[]? others = null, AppDriver? app = null)
    {
        // Passing an existing app lets Job15 reuse it after leaving a game; each call takes a new
        // code.
        app ??= AppDriver.Start(server.Address);
        var code = ServerFixture.Code();
        app.Enter("Anna", code);
        var gateways = new List<IGameGateway>();
        foreach (var name in others ?? ["Bea"])
        {
            var (_, gateway, _) = server.Client();
            await gateway.JoinGameAsync(code, name);
            gateways.Add(gateway);
        }
        // The trailing newline matches the start button only when " (gesperrt)" no longer follows
        // it, which happens once the others have joined.
        app.Until("<Spiel starten>\n");
        app.Tap("Spiel starten");
        app.Until("Runde 1: Decke zwei deiner Karten auf.");
        // gateways[0] is the first name in others, which is Bea in every caller.
        return (app, gateways[0], code);
    }

    /// <summary>Both reveal slots 0 and 1; if Bea starts, she swaps her slot 0, so that it is Anna's turn.</summary>
    private async Task<(AppDriver App, IGameGateway Bea)> MyTurn(AppDriver? again = null)
    {
        var (app, bea, _) = await Started(app: again);
        // Slots 0 and 1 are Anna's first two slots, TapAreas()[^12] and [^11].
        app.TapSlot(0);
        app.TapSlot(1);
        app.Until("Warte, bis alle");
        await bea.SendAsync(GameAction.Reveal, 0);
        await bea.SendAsync(GameAction.Reveal, 1);
        // After both initial reveals one of the two players is to move. If it is Bea, she draws
        // and places the card on her slot 0, which passes the turn to Anna.
        if ((await View(bea)).CurrentPlayerId == bea.Session!.PlayerId)
        {
            await bea.SendAsync(GameAction.Draw);
            await bea.SendAsync(GameAction.Place, 0);
        }
        app.Until("Du bist am Zug");
        return (app, bea);
    }

    /// <summary>Each player in turn draws and reveals a face-down card, until the round is over.</summary>
    private static async Task<GamePhase> PlayRound(AppDriver app, IGameGateway bea)
    {
        // Both seats move through gateways, Anna through app.Gateway, so the app only has to
        // follow the pushed updates.
        var view = await View(bea);
        // Each pass lets the current player draw, then discard that card and reveal the first
        // face-down slot in their own grid. The view in the response decides who moves next and
        // whether the phase is still TurnDraw. The returned phase lets the caller tell a finished
        // round from a finished game.
        while (view.Phase is GamePhase.TurnDraw)
        {
            var player = view.CurrentPlayerId == bea.Session!.PlayerId ? bea : app.Gateway;
            await player.SendAsync(GameAction.Draw);
            var slot = view.Players.Single(p => p.Id == player.Session!.PlayerId).Grid.ToList().FindIndex(s => s.State == SlotState.FaceDown);
            view = (await player.SendAsync(GameAction.DiscardReveal, slot)).Value!.View;
        }
        return view.Phase;
    }

    [Fact]
    public async Task Job02_join_by_code_and_both_lobbies_list_both()
    {
        var code = ServerFixture.Code();
        // Bea hosts through a view model first; the app then joins with create: false.
        var bea = await Lobby("Bea", code, create: true);
        var app = AppDriver.Start(server.Address);

        var screen = app.Enter("Anna", code, create: false);

        Assert.Contains("Bea", screen);
        Assert.Contains("Warte auf den Gastgeber", screen);
        // Bea's list is checked repeatedly, because Anna appears in it only after her join has
        // reached Bea's client; the host must stay listed first.
        AppDriver.Eventually(() => bea.Players.Select(p => p.Name).SequenceEqual(["Bea", "Anna"]));
    }

    [Fact]
    public async Task Job03_the_host_starts_and_both_apps_switch_to_the_table()
    {
        var app = AppDriver.Start(server.Address);
        var code = ServerFixture.Code();
        app.Enter("Anna", code);
        var bea = await Lobby("Bea", code, create: false);
        var beaStarted = false;
        // The flag records the view model's GameStarted event, so the test sees Bea's client
        // switch to the table without a screen of its own.
        bea.GameStarted += () => beaStarted = true;

        app.Until("<Spiel starten>\n");
        app.Tap("Spiel starten");

        // The app shows its page name on screen, and "(GamePage)" confirms that it left the lobby.
        app.Until("(GamePage)", "Runde 1");
        AppDriver.Eventually(() => beaStarted);
    }

    [Fact]
    public async Task Job04_a_disconnected_player_shows_offline()
    {
        var app = AppDriver.Start(server.Address);
        var code = ServerFixture.Code();
        app.Enter("Anna", code);
        var (bea, beaGateway, _) = server.Client();
        bea.PlayerName = "Bea";
        bea.SecretCode = code;
        await bea.JoinGameCommand.ExecuteAsync(null);
        // Waits until Bea is listed and nothing reads "offline", so a later "offline" can only
        // come from her disconnect.
        AppDriver.Eventually(() => app.Host.Show().Contains("Bea") && !app.Host.Show().Contains("offline"));

        // Bea only closes her live connection and keeps her seat; that alone must mark her offline
        // on Anna's screen.
        await beaGateway.DisconnectAsync();

        app.Until("Bea", "offline");
    }

    [Fact]
    public void Job06_forget_a_seat_that_fails_to_resume()
    {
        // An address other than the test server's, so that resuming the saved seat reaches
        // nothing.
        var unreachable = new Uri("http://127.0.0.1:9/");
        var app = AppDriver.Start(server.Address, folder =>
        {
            // prepare runs after AppDriver.Start has stored the test server's address, so this
            // call overwrites it. The seat is saved under the same unreachable address.
            new FileServerAddress(folder, server.Address).TrySet(unreachable.ToString());
            new FileSessionStore(folder).Save(new GameSession("G", "code", "p", "t"), unreachable);
        });
        app.Until("nicht erreichbar", "Gespeicherte Sitzung vergessen");

        app.Tap("Gespeicherte Sitzung vergessen");

        // After forgetting, both the offer and the error must be gone, and the store holds no seat
        // for that address.
        AppDriver.Eventually(() => !app.Host.Show().Contains("Gespeicherte Sitzung") && !app.Host.Show().Contains("erreichbar"));
        Assert.Null(new FileSessionStore(app.Folder).Load(unreachable));
    }

    [Fact]
    public void Job07_change_the_server_address_and_reset_it()
    {
        var app = AppDriver.Start(server.Address);
        app.Tap("Serveradresse ändern");

        app.Type("https://api.example.de/", "kein-server");
        app.Tap("Übernehmen");
        app.Until("Bitte eine vollstaendige Adresse angeben");
        app.Type("https://api.example.de/", "http://127.0.0.1:5999");
        app.Tap("Übernehmen");
        app.Until("Adresse uebernommen.", "http://127.0.0.1:5999/");
        Assert.Equal(new Uri("http://127.0.0.1:5999/"), new FileServerAddress(app.Folder, server.Address).Current);
        app.Tap("Vorgabe");
        app.Until("Vorgabe wiederhergestellt.", "http://localhost:5080/");
    }

    [Fact]
    public async Task Job08_an_empty_name_or_a_short_code_sends_nothing()
    {
        var app = AppDriver.Start(server.Address);

        // Tapping create with an empty name only brings up the name prompt.
        app.Tap("Neue Partie eröffnen");
        app.Until("Bitte gib deinen Namen ein.");
        app.Type("Dein Name", "Anna");
        // " ab1 " trims to "ab1", which is three characters, one short of the four a code needs,
        // so again nothing is sent.
        app.Type("Secret Code", " ab1 ");
        app.Tap("Neue Partie eröffnen");

        Assert.DoesNotContain("Code: ", app.Until("Der Secret Code braucht mindestens vier Zeichen."));
        // A separate client checks that no game exists under "ab1": joining it is answered with
        // the unknown-game message.
        var (_, probe, _) = server.Client();
        Assert.Equal("Zu diesem Secret Code gibt es keine Partie.", (await probe.JoinGameAsync("ab1", "X")).Error!.Message);
    }

    [Fact]
    public async Task Job09_the_table_loads_when_the_page_appears()
    {
        var (app, _, _) = await Started();

        // The table has loaded once both names, the draw pile with its count, the discard pile and
        // Anna's zero open and total scores are shown.
        var screen = app.Until("Bea", "Stapel (125)", "Ablage", "Anna", "offen: 0", "gesamt: 0");

        // There are 26 tap areas: Bea's twelve slots, the draw pile, the discard pile and Anna's
        // twelve slots. So ^13 is the discard pile, which shows a face, and ^12 is Anna's slot 0,
        // which is still face down.
        Assert.Equal(26, app.TapAreas().Count);
        Assert.StartsWith("Bild card_front_", app.ImageAt(app.TapAreas()[^13]));
        Assert.Equal("Bild card_back.png", app.ImageAt(app.TapAreas()[^12]));
        Assert.DoesNotContain("in der Hand", screen);
    }

    [Fact]
    public async Task Job10_reveal_two_starting_cards_and_the_starter_is_named()
    {
        var (app, bea, _) = await Started();

        // Slot 5 is TapAreas()[^7], and its face is checked below.
        app.TapSlot(0);
        app.TapSlot(5);
        app.Until("Warte, bis alle");
        await bea.SendAsync(GameAction.Reveal, 0);
        var view = (await bea.SendAsync(GameAction.Reveal, 1)).Value!.View;

        var anna = view.Players.Single(p => p.Name == "Anna");
        // Bea's view after the last reveal decides who is named to move. Anna's open sum must
        // equal her two revealed values; for example, 3 and 7 give "offen: 10".
        app.Until(view.CurrentPlayerId == anna.Id ? "Du bist am Zug" : "Bea ist am Zug", $"offen: {anna.Grid[0].Value + anna.Grid[5].Value}");
        Assert.StartsWith("Bild card_front_", app.ImageAt(app.TapAreas()[^7]));
    }

    [Fact]
    public async Task Job11_draw_from_the_pile()
    {
        var (app, _) = await MyTurn();

        app.TapDrawPile();

        app.Until("in der Hand", "tippe auf die Ablage");
        // The card in hand is drawn on the line right after the "Ablage" label. Its image must
        // match the value that the app's own gateway reports as drawn.
        Assert.Equal($"Bild {FlipTwelve.CardArt.CardImages.Front((await View(app.Gateway)).MyDrawnCardValue!.Value)}", app.Host.Show().Split('\n').Select(l => l.Trim()).SkipWhile(l => l != "Ablage").ElementAt(1));
    }

    [Fact]
    public async Task Job12_place_the_card_in_hand_on_a_slot()
    {
        var (app, _) = await MyTurn();
        app.TapDrawPile();
        app.Until("in der Hand");
        var drawn = (await View(app.Gateway)).MyDrawnCardValue!.Value;

        // Placing on slot 5 ends Anna's turn, empties her hand and shows the drawn card at
        // TapAreas()[^7].
        app.TapSlot(5);

        Assert.DoesNotContain("in der Hand", app.Until("Bea ist am Zug"));
        Assert.Equal($"Bild {FlipTwelve.CardArt.CardImages.Front(drawn)}", app.ImageAt(app.TapAreas()[^7]));
    }

    [Fact]
    public async Task Job13_take_the_top_discard_and_place_it()
    {
        var (app, _) = await MyTurn();
        // The discard pile (^13) is read before taking, so its image can be compared after the
        // card is placed on slot 6 (^6).
        var top = app.ImageAt(app.TapAreas()[^13]);

        app.TapDiscardPile();
        app.Until("in der Hand", "Lege die Karte auf eines deiner Felder.");
        app.TapSlot(6);

        app.Until("Bea ist am Zug");
        Assert.Equal(top, app.ImageAt(app.TapAreas()[^6]));
    }

    [Fact]
    public async Task Job14_discard_the_drawn_card_and_reveal_a_slot()
    {
        var (app, _) = await MyTurn();
        app.TapDrawPile();
        app.Until("in der Hand");
        var drawn = $"Bild {FlipTwelve.CardArt.CardImages.Front((await View(app.Gateway)).MyDrawnCardValue!.Value)}";

        // With a card in hand, a first tap on the discard pile offers a cancel. Cancelling must
        // close that offer before the second tap asks for a face-down card.
        app.TapDiscardPile();
        app.Tap("Abwerfen abbrechen");
        AppDriver.Eventually(() => !app.Host.Show().Contains("Abwerfen abbrechen"));
        app.TapDiscardPile();
        app.Until("Wähle eine verdeckte Karte");
        app.TapSlot(7);

        app.Until("Bea ist am Zug");
        // The drawn card now tops the discard pile, and slot 7 (^5) is face up.
        Assert.Equal(drawn, app.ImageAt(app.TapAreas()[^13]));
        Assert.StartsWith("Bild card_front_", app.ImageAt(app.TapAreas()[^5]));
    }

    [Fact]
    public async Task Job15_the_round_ends_and_the_next_one_starts()
    {
        AppDriver? app = null;
        // Up to five games are tried with one app; after leaving, MyTurn starts a new game under a
        // new code.
        for (var attempt = 0; attempt < 5; attempt++)
        {
            (app, var bea) = await MyTurn(app);
            // A round can end the game at once when a doubled total passes the target; then leave and play another.
            if (await PlayRound(app, bea) != GamePhase.RoundEnded)
            {
                app.Tap("Partie verlassen");
                app.Until("Neue Partie eröffnen");
                continue;
            }
            app.Until("Runde 1 ist vorbei", "<Nächste Runde>");
            // At round end every one of Anna's twelve slots, TapAreas()[^12..], shows a face.
            Assert.All(app.TapAreas()[^12..], slot => Assert.NotEqual("Bild card_back.png", app.ImageAt(slot)));

            app.Tap("Nächste Runde");

            app.Until("Runde 2: Decke zwei deiner Karten auf.");
            return;
        }
        Assert.Fail("every game ended in its first round");
    }

    [Fact]
    public async Task Job16_the_game_ends_at_the_target_score_and_names_the_winners()
    {
        var (app, bea) = await MyTurn();
        // Rounds go on until one ends in a phase other than RoundEnded. PlayRound runs before the
        // round < 20 check, so at most 21 rounds are played. Each new round needs both players'
        // two initial reveals before PlayRound can continue.
        for (var round = 0; await PlayRound(app, bea) == GamePhase.RoundEnded && round < 20; round++)
        {
            await bea.SendAsync(GameAction.NextRound);
            foreach (var player in new[] { bea, app.Gateway })
            {
                await player.SendAsync(GameAction.Reveal, 0);
                await player.SendAsync(GameAction.Reveal, 1);
            }
        }

        var players = (await View(bea)).Players;
        // Some total must have reached 100 for the loop to have stopped at game end.
        Assert.Contains(players, player => player.TotalScore >= 100);
        // Every player with the lowest total counts as a winner. Winners are named in the order of
        // the view's player list and joined with ", ".
        var winners = players.Where(player => player.TotalScore == players.Min(p => p.TotalScore)).Select(player => player.Name);
        app.Until("Spielende! Gewonnen hat: " + string.Join(", ", winners));
    }

    [Fact]
    public async Task Job17_leave_the_game_and_the_others_play_on()
    {
        // Three players take part, so two remain after Anna leaves.
        var (app, bea, _) = await Started(["Bea", "Cem"]);

        app.Tap("Partie verlassen");

        Assert.DoesNotContain("Code:", app.Until("(LobbyPage)", "Neue Partie eröffnen"));
        var view = await View(bea);
        // The others' game stays in InitialReveal, and Anna's seat is kept but marked HasLeft.
        Assert.Equal(GamePhase.InitialReveal, view.Phase);
        Assert.True(view.Players.Single(player => player.Name == "Anna").HasLeft);
    }

    [Fact]
    public async Task Job18_other_moves_arrive_live_and_a_refused_move_shows_its_message()
    {
        var (app, bea, _) = await Started();

        // Bea reveals her slot 3. On Anna's screen that slot is TapAreas()[3], because the
        // opponent's slots come first, and it must come to show the revealed card's image.
        var revealed = (await bea.SendAsync(GameAction.Reveal, 3)).Value!.View.Players.Single(p => p.Name == "Bea").Grid[3].Value!.Value;
        AppDriver.Eventually(() => app.ImageAt(app.TapAreas()[3]) == $"Bild {FlipTwelve.CardArt.CardImages.Front(revealed)}");
        // Drawing during the initial reveal is refused, and the app shows the server's message for
        // that refusal.
        app.TapDrawPile();

        app.Until("Das geht gerade nicht.");
    }
}
