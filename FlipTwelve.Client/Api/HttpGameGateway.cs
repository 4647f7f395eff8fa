/*
 * Talks to the game server. Each move or seat request is one HTTP call through CallAsync, which
 * turns listed network failures and error answers into failed results. Live updates come over a
 * SignalR hub and are raised again as the Updated, PresenceChanged and ConnectionFailed events.
 * Creating or joining a table stores the returned seat in Session, and later moves and the hub
 * connection carry that seat's token in a header, so SendAsync and ConnectAsync need a seat first.
 * ResumeAsync sets a saved seat and drops it again when the server answers not found.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using FlipTwelve.Client.Session;
using FlipTwelve.Contracts;
using Microsoft.AspNetCore.SignalR.Client;

namespace FlipTwelve.Client.Api;

/// <summary>The gateway over HTTP and the SignalR hub of the server at <see cref="IServerAddress.Current"/>.</summary>
public sealed class HttpGameGateway(IServerAddress address) : IGameGateway
{
    /// <summary>
    /// Shown for any caught transport failure, timeout or unreadable answer, in place of the
    /// exception text.
    /// </summary>
    private const string Unreachable = "Der Server ist nicht erreichbar. Bitte prüfe die Serveradresse.";

    /// <summary>
    /// One client serves all calls; a request that runs longer than 15 seconds is cancelled, and
    /// CallAsync reports it as unreachable through its TaskCanceledException filter.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };
    /// <summary>
    /// The open hub connection, or null; DisconnectAsync takes it out atomically.
    /// </summary>
    private HubConnection? _hub;

    public GameSession? Session { get; private set; }

    public event Action<ActionResponse>? Updated;

    public event Action<string, bool>? PresenceChanged;

    public event Action<string>? ConnectionFailed;

    /// <summary>
    /// The seat is recorded only when the server answers with a body, so a failed create leaves any
    /// earlier Session in place.
    /// </summary>
    public async Task<GatewayResult<JoinedGameResponse>> CreateGameAsync(string secretCode, string hostName) =>
        Seated(await CallAsync<JoinedGameResponse>(HttpMethod.Post, "games", new CreateGameRequest(hostName, secretCode), null));

    public async Task<GatewayResult<JoinedGameResponse>> JoinGameAsync(string secretCode, string playerName) =>
        Seated(await CallAsync<JoinedGameResponse>(HttpMethod.Post, $"games/{Uri.EscapeDataString(secretCode)}/players", new JoinGameRequest(playerName), null));

    public Task<GatewayResult<ActionResponse>> SendAsync(GameAction action, int? gridIndex = null)
    {
        // Without a seat no request is made and the failure comes back already completed.
        if (Session is not { } session)
            return Task.FromResult(new GatewayResult<ActionResponse>(null, new ErrorResponse("NoSession", "Du sitzt an keinem Tisch.")));
        // Multi-word actions need hyphenated routes; the rest use the lower-cased enum name, so
        // Reveal posts to games/{code}/reveal and TakeDiscard to games/{code}/take-discard.
        var route = action switch
        {
            GameAction.TakeDiscard => "take-discard",
            GameAction.DiscardReveal => "discard-reveal",
            GameAction.NextRound => "next-round",
            _ => action.ToString().ToLowerInvariant(),
        };
        // A body is sent only for moves that name a slot; otherwise the POST carries no content.
        var body = gridIndex is { } index ? new GridIndexRequest(index) : null;
        return CallAsync<ActionResponse>(HttpMethod.Post, $"games/{Uri.EscapeDataString(session.SecretCode)}/{route}", body, session.Token);
    }

    public async Task<GatewayResult<ActionResponse>> ResumeAsync(GameSession session)
    {
        // The seat is set before the call and stays set when the server is unreachable; only a
        // not-found answer drops it.
        Session = session;
        var result = await CallAsync<ActionResponse>(HttpMethod.Get, $"games/{Uri.EscapeDataString(session.SecretCode)}", null, session.Token);
        // A seat the server no longer knows is gone for good.
        if (result.Error?.Code == nameof(HttpStatusCode.NotFound))
            Session = null;
        return result;
    }

    public async Task<GatewayResult> ConnectAsync()
    {
        // Any earlier hub is disposed first, so a second connect replaces the connection instead
        // of adding one.
        await DisconnectAsync();
        if (Session is not { } session)
            return GatewayResult.Fail("Du sitzt an keinem Tisch.");
        // Because the address ends with a slash, the hub resolves to {address}/hub, and the player
        // token goes in a header on the connection request.
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(address.Current, "hub"), options => options.Headers[FlipTwelveHeaders.PlayerToken] = session.Token)
            .WithAutomaticReconnect()
            .Build();
        // The handlers are registered before StartAsync, so messages sent right after connecting
        // reach them.
        hub.On<ActionResponse>("Updated", response => Updated?.Invoke(response));
        hub.On<string, bool>("PresenceChanged", (playerId, isOnline) => PresenceChanged?.Invoke(playerId, isOnline));
        // SignalR passes null to Closed on a deliberate stop or dispose, so only an unexpected
        // drop, including one after automatic reconnect gives up, raises ConnectionFailed.
        hub.Closed += error =>
        {
            if (error is not null)
                ConnectionFailed?.Invoke("Die Live-Verbindung zum Server ist abgebrochen.");
            return Task.CompletedTask;
        };
        try
        {
            await hub.StartAsync();
        }
        catch (Exception)
        {
            // A hub that failed to start is disposed and never stored, so _hub stays null.
            await hub.DisposeAsync();
            return GatewayResult.Fail("Die Live-Verbindung zum Server ließ sich nicht öffnen.");
        }
        _hub = hub;
        return GatewayResult.Ok();
    }

    public async Task DisconnectAsync()
    {
        // Taking the hub out before disposing means two overlapping calls cannot both dispose it.
        if (Interlocked.Exchange(ref _hub, null) is { } hub)
            await hub.DisposeAsync();
    }

    public void ClearSession()
    {
        Session = null;
        // The disconnect is started but not awaited, so ClearSession returns before the hub has
        // closed.
        _ = DisconnectAsync();
    }

    private GatewayResult<JoinedGameResponse> Seated(GatewayResult<JoinedGameResponse> result)
    {
        if (result.Value is { } joined)
            Session = new GameSession(joined.GameId, joined.SecretCode, joined.PlayerId, joined.Token);
        return result;
    }

    /// <summary>One request; an unreachable server or an error answer becomes a failed result.</summary>
    private async Task<GatewayResult<T>> CallAsync<T>(HttpMethod method, string route, object? body, string? token)
        where T : class
    {
        try
        {
            // The current address is read on every call, so an address changed in settings applies
            // to the next request.
            using var request = new HttpRequestMessage(method, new Uri(address.Current, route));
            if (body is not null)
                request.Content = JsonContent.Create(body, body.GetType(), options: JsonSerializerOptions.Web);
            if (token is not null)
                request.Headers.Add(FlipTwelveHeaders.PlayerToken, token);
            using var response = await _http.SendAsync(request);
            // A success answer whose body is JSON null gives a null Value with no Error, so
            // Success is true while Value is null.
            if (response.IsSuccessStatusCode)
                return new(await response.Content.ReadFromJsonAsync<T>(JsonSerializerOptions.Web), null);
            // The server's own message is used when its error body can be read; ReadErrorAsync
            // supplies a generic one otherwise.
            var error = await ReadErrorAsync(response);
            // Not found keeps its status as the code, so ResumeAsync can tell a lost seat.
            return new(null, response.StatusCode == HttpStatusCode.NotFound ? error with { Code = nameof(HttpStatusCode.NotFound) } : error);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException)
        {
            // A timeout arrives here as TaskCanceledException and a malformed success body as
            // JsonException, so both are reported as an unreachable server.
            return new(null, new ErrorResponse("Unreachable", Unreachable));
        }
    }

    private static async Task<ErrorResponse> ReadErrorAsync(HttpResponseMessage response)
    {
        try
        {
            // An error body counts only if it parses and carries a message; one without a message
            // falls through to the generic text.
            if (await response.Content.ReadFromJsonAsync<ErrorResponse>(JsonSerializerOptions.Web) is { Message: not null } error)
                return error;
        }
        catch (Exception exception) when (exception is JsonException or NotSupportedException)
        {
        }
        // The fallback uses the status name as the code and puts the number in the message, for
        // example 409 gives code Conflict and a message ending in (409).
        return new ErrorResponse(response.StatusCode.ToString(), $"Der Server hat die Anfrage abgelehnt ({(int)response.StatusCode}).");
    }
}
