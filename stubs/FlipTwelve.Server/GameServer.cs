// Stand-in for the FlipTwelve game server, which is not part of this code. It keeps games in
// memory and lets the real engine (FlipTwelveGame) decide every move; it answers with the real
// contracts over HTTP and pushes each player's own view over a SignalR hub.
using System.Collections.Concurrent;
using FlipTwelve.Contracts;
using FlipTwelve.Engine;
using FlipTwelve.Engine.Cards;
using FlipTwelve.Engine.Events;
using FlipTwelve.Engine.State;
using Microsoft.AspNetCore.SignalR;

namespace FlipTwelve.Server;

public static class GameServer
{
    public const string DefaultUrl = "http://localhost:5080";

    /// <summary>Builds the server; it listens on <see cref="DefaultUrl"/> unless --urls says otherwise.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<Tables>();
        var app = builder.Build();
        app.MapHub<GameHub>("/hub");

        app.MapPost("/games", (CreateGameRequest request, Tables tables) =>
        {
            var table = new Table(request.SecretCode.Trim());
            if (!tables.ByCode.TryAdd(table.Code, table))
                return Error(StatusCodes.Status409Conflict, "CodeInUse", "Dieser Secret Code ist schon vergeben.");
            return tables.Seat(table, request.HostName);
        });
        app.MapPost("/games/{code}/players", (string code, JoinGameRequest request, Tables tables) =>
            tables.ByCode.TryGetValue(code, out var table)
                ? tables.Seat(table, request.PlayerName)
                : Error(StatusCodes.Status404NotFound, "UnknownGame", "Zu diesem Secret Code gibt es keine Partie."));
        app.MapGet("/games/{code}", (string code, HttpRequest http, Tables tables) =>
            tables.Find(code, http) is not var (table, playerId) ? UnknownSeat()
                : Results.Ok(table.Response(playerId, [])));
        app.MapPost("/games/{code}/{action}", async (string code, string action, HttpRequest http, Tables tables) =>
        {
            if (tables.Find(code, http) is not var (table, playerId))
                return UnknownSeat();
            var index = http.HasJsonContentType() ? (await http.ReadFromJsonAsync<GridIndexRequest>())?.GridIndex ?? -1 : -1;
            Func<FlipTwelveGame, ActionResult>? move = action switch
            {
                "start" => game => game.StartGame(playerId),
                "reveal" => game => game.RevealInitialCard(playerId, index),
                "draw" => game => game.DrawFromPile(playerId),
                "take-discard" => game => game.TakeFromDiscard(playerId),
                "place" => game => game.PlaceDrawnCard(playerId, index),
                "discard-reveal" => game => game.DiscardDrawnAndReveal(playerId, index),
                "next-round" => game => game.StartNextRound(),
                "leave" => game => game.AbandonPlayer(playerId),
                _ => null,
            };
            if (move is null)
                return Error(StatusCodes.Status404NotFound, "UnknownAction", "Diesen Spielzug gibt es nicht.");
            ActionResult result;
            lock (table)
                result = move(table.Game);
            if (!result.Success)
                return Refused(result.Error!.Value);
            if (action == "leave")
                tables.Leave(table, playerId);
            await tables.PushAsync(table, result.Events);
            return Results.Ok(table.Response(playerId, result.Events));
        });
        return app;
    }

    internal static IResult Error(int status, string code, string message) =>
        Results.Json(new ErrorResponse(code, message), statusCode: status);

    private static IResult UnknownSeat() =>
        Error(StatusCodes.Status404NotFound, "UnknownSeat", "Diese Partie oder dieser Platz ist nicht mehr bekannt.");

    internal static IResult Refused(RuleViolation violation) => Error(StatusCodes.Status409Conflict, violation.ToString(), violation switch
    {
        RuleViolation.UnknownPlayer => "Du sitzt nicht an diesem Tisch.",
        RuleViolation.PlayerAlreadyJoined => "Du sitzt schon an diesem Tisch.",
        RuleViolation.GameFull => "Der Tisch ist voll.",
        RuleViolation.TooFewPlayers => "Es braucht mindestens zwei Spieler.",
        RuleViolation.NotTheHost => "Nur der Gastgeber kann das Spiel starten.",
        RuleViolation.GameAlreadyStarted => "Das Spiel läuft bereits.",
        RuleViolation.WrongPhase => "Das geht gerade nicht.",
        RuleViolation.NotYourTurn => "Du bist nicht am Zug.",
        RuleViolation.InvalidGridIndex => "Dieses Feld gibt es nicht.",
        RuleViolation.SlotAlreadyFaceUp => "Diese Karte liegt schon offen.",
        RuleViolation.SlotCleared => "Dieses Feld ist abgeräumt.",
        RuleViolation.InitialRevealAlreadyDone => "Du hast deine zwei Startkarten schon aufgedeckt.",
        RuleViolation.CannotDiscardCardTakenFromDiscardPile => "Eine Karte vom Ablagestapel musst du einsetzen.",
        RuleViolation.PlayerAlreadyLeft => "Du hast die Partie schon verlassen.",
        _ => "Dieser Zug ist nicht erlaubt.",
    });
}

/// <summary>One game: the engine, the seats behind their tokens and who is connected.</summary>
internal sealed class Table(string code)
{
    public string Code { get; } = code;

    public FlipTwelveGame Game { get; } = FlipTwelveGame.Create(new GameSettings(), new RandomShuffler());

    /// <summary>Open connections per player id.</summary>
    public ConcurrentDictionary<string, int> Connections { get; } = new();

    public List<PlayerPresence> Presence()
    {
        lock (this)
            return Game.ViewFor(string.Empty).Players
                .Select(player => (player.Id, Online: Connections.GetValueOrDefault(player.Id) > 0))
                .Select(seat => new PlayerPresence(seat.Id, seat.Online, !seat.Online && Game.Phase == GamePhase.WaitingForPlayers))
                .ToList();
    }

    public ActionResponse Response(string playerId, IReadOnlyList<GameEvent> events)
    {
        lock (this)
            return new ActionResponse(Game.ViewFor(playerId), Presence(), events);
    }
}

/// <summary>All tables by secret code, and every seat by its token.</summary>
internal sealed class Tables(IHubContext<GameHub> hub)
{
    public ConcurrentDictionary<string, Table> ByCode { get; } = new(StringComparer.Ordinal);

    public ConcurrentDictionary<string, (Table Table, string PlayerId)> ByToken { get; } = new();

    public (Table Table, string PlayerId)? Find(string code, HttpRequest http) =>
        ByToken.TryGetValue(http.Headers[FlipTwelveHeaders.PlayerToken].ToString(), out var seat) && seat.Table.Code == code
            ? seat : null;

    public IResult Seat(Table table, string name)
    {
        var playerId = Guid.NewGuid().ToString("N")[..8];
        ActionResult result;
        lock (table)
            result = table.Game.AddPlayer(playerId, name.Trim());
        if (!result.Success)
            return GameServer.Refused(result.Error!.Value);
        var token = Guid.NewGuid().ToString("N");
        ByToken[token] = (table, playerId);
        _ = PushAsync(table, result.Events);
        var response = table.Response(playerId, result.Events);
        return Results.Ok(new JoinedGameResponse(response.View.GameId, table.Code, playerId, token, response.View, response.Presence));
    }

    /// <summary>A player who left the table loses their seat's token.</summary>
    public void Leave(Table table, string playerId)
    {
        foreach (var seat in ByToken.Where(seat => seat.Value.Table == table && seat.Value.PlayerId == playerId).ToList())
            ByToken.TryRemove(seat.Key, out _);
    }

    /// <summary>Sends every seated player their own view after an accepted action.</summary>
    public Task PushAsync(Table table, IReadOnlyList<GameEvent> events) =>
        Task.WhenAll(table.Game.ViewFor(string.Empty).Players.Where(player => !player.HasLeft).Select(player =>
            hub.Clients.Group(GameHub.Group(table, player.Id)).SendAsync("Updated", table.Response(player.Id, events))));

    public Task PushPresenceAsync(Table table, string playerId, bool isOnline) =>
        Task.WhenAll(table.Game.ViewFor(string.Empty).Players.Select(player =>
            hub.Clients.Group(GameHub.Group(table, player.Id)).SendAsync("PresenceChanged", playerId, isOnline)));
}

/// <summary>The live channel: the token in the header names the seat.</summary>
internal sealed class GameHub(Tables tables) : Hub
{
    public static string Group(Table table, string playerId) => table.Code + "/" + playerId;

    public override async Task OnConnectedAsync()
    {
        var token = Context.GetHttpContext()?.Request.Headers[FlipTwelveHeaders.PlayerToken].ToString() ?? string.Empty;
        if (!tables.ByToken.TryGetValue(token, out var seat))
        {
            Context.Abort();
            return;
        }
        Context.Items["seat"] = seat;
        await Groups.AddToGroupAsync(Context.ConnectionId, Group(seat.Table, seat.PlayerId));
        if (seat.Table.Connections.AddOrUpdate(seat.PlayerId, 1, (_, count) => count + 1) == 1)
            await tables.PushPresenceAsync(seat.Table, seat.PlayerId, true);
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        if (Context.Items["seat"] is (Table table, string playerId)
            && table.Connections.AddOrUpdate(playerId, 0, (_, count) => count - 1) == 0)
            await tables.PushPresenceAsync(table, playerId, false);
    }
}
