/*
 * Request, response and error records for a game, carrying engine views and events alongside
 * per-player presence, plus the name of the header holding a player's token.
 */
using FlipTwelve.Engine.Events;
using FlipTwelve.Engine.Views;

namespace FlipTwelve.Contracts;

public static class FlipTwelveHeaders
{
	/// <summary>
	/// Only the header name is defined here; nothing in these types reads or writes it.
	/// </summary>
	public const string PlayerToken = "X-Player-Token";
}

public sealed record CreateGameRequest(string HostName, string SecretCode);

public sealed record JoinGameRequest(string PlayerName);

public sealed record GridIndexRequest(int GridIndex);

public sealed record RemovePlayerRequest(string PlayerId);

public sealed record ActionResponse(
	GameView View,
	IReadOnlyList<PlayerPresence> Presence,
	IReadOnlyList<GameEvent> Events);

public sealed record JoinedGameResponse(
	string GameId,
	string SecretCode,
	string PlayerId,
	string Token,
	GameView View,
	IReadOnlyList<PlayerPresence> Presence);

/// <summary>
/// One entry per player, listed with the view in both response records.
/// </summary>
public sealed record PlayerPresence(
	string PlayerId,
	bool IsOnline,
	bool CanBeRemoved);

public sealed record ErrorResponse(string Code, string Message);
