using FlipTwelve.Client.Session;
using FlipTwelve.Contracts;

namespace FlipTwelve.Client.Api;

/// <summary>The app's way to the game server. A failure comes back as a failed result, never as an exception.</summary>
public interface IGameGateway
{
    /// <summary>The seat in use; null when none is, or when the server no longer knows it.</summary>
    GameSession? Session { get; }

    /// <summary>The server sent this player's view after someone's accepted move.</summary>
    event Action<ActionResponse>? Updated;

    event Action<string, bool>? PresenceChanged;

    event Action<string>? ConnectionFailed;

    Task<GatewayResult<JoinedGameResponse>> CreateGameAsync(string secretCode, string hostName);

    Task<GatewayResult<JoinedGameResponse>> JoinGameAsync(string secretCode, string playerName);

    Task<GatewayResult<ActionResponse>> SendAsync(GameAction action, int? gridIndex = null);

    /// <summary>Takes up a saved seat and returns the current view of its table.</summary>
    Task<GatewayResult<ActionResponse>> ResumeAsync(GameSession session);

    /// <summary>Opens the live channel for the current seat.</summary>
    Task<GatewayResult> ConnectAsync();

    Task DisconnectAsync();

    void ClearSession();
}
