namespace FlipTwelve.Client.Session;

/// <summary>A seat at a table: enough to rejoin it after a restart.</summary>
public sealed record GameSession(string GameId, string SecretCode, string PlayerId, string Token);
