using System.Text.Json.Serialization;

namespace FlipTwelve.Engine.Events;

/// <summary>
/// Something that happened at the table. Polymorphic in JSON, so a list of events keeps each
/// event's own record type over the wire.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(PlayerJoined), nameof(PlayerJoined))]
[JsonDerivedType(typeof(PlayerLeft), nameof(PlayerLeft))]
[JsonDerivedType(typeof(PlayerAbandoned), nameof(PlayerAbandoned))]
[JsonDerivedType(typeof(GameStarted), nameof(GameStarted))]
[JsonDerivedType(typeof(RoundStarted), nameof(RoundStarted))]
[JsonDerivedType(typeof(CardsDealt), nameof(CardsDealt))]
[JsonDerivedType(typeof(InitialCardRevealed), nameof(InitialCardRevealed))]
[JsonDerivedType(typeof(StartingPlayerDetermined), nameof(StartingPlayerDetermined))]
[JsonDerivedType(typeof(CardDrawnFromPile), nameof(CardDrawnFromPile))]
[JsonDerivedType(typeof(CardTakenFromDiscard), nameof(CardTakenFromDiscard))]
[JsonDerivedType(typeof(CardSwapped), nameof(CardSwapped))]
[JsonDerivedType(typeof(CardDiscarded), nameof(CardDiscarded))]
[JsonDerivedType(typeof(CardRevealed), nameof(CardRevealed))]
[JsonDerivedType(typeof(DrawPileRefilled), nameof(DrawPileRefilled))]
[JsonDerivedType(typeof(ColumnCleared), nameof(ColumnCleared))]
[JsonDerivedType(typeof(FinalTurnTriggered), nameof(FinalTurnTriggered))]
[JsonDerivedType(typeof(TurnEnded), nameof(TurnEnded))]
[JsonDerivedType(typeof(RoundEnded), nameof(RoundEnded))]
[JsonDerivedType(typeof(GameEnded), nameof(GameEnded))]
public abstract record GameEvent;

public sealed record PlayerJoined(string PlayerId, string Name) : GameEvent;

public sealed record PlayerLeft(string PlayerId) : GameEvent;

/// <summary>A player left a running game; their grid went to the discard pile.</summary>
public sealed record PlayerAbandoned(string PlayerId) : GameEvent;

public sealed record GameStarted(string GameId, IReadOnlyList<string> PlayerIds) : GameEvent;

public sealed record RoundStarted(int RoundNumber) : GameEvent;

public sealed record CardsDealt(int CardsPerPlayer, int DrawPileCount, int TopDiscardValue) : GameEvent;

public sealed record InitialCardRevealed(string PlayerId, int GridIndex, int Value) : GameEvent;

/// <summary>The player who opens the round, with the sum of their starting cards.</summary>
public sealed record StartingPlayerDetermined(string PlayerId, int RevealedSum) : GameEvent;

public sealed record CardDrawnFromPile(string PlayerId, int Value, int DrawPileCount) : GameEvent;

public sealed record CardTakenFromDiscard(string PlayerId, int Value) : GameEvent;

public sealed record CardSwapped(string PlayerId, int GridIndex, int PlacedValue, int DisplacedValue, bool WasFaceDown) : GameEvent;

public sealed record CardDiscarded(string PlayerId, int Value) : GameEvent;

public sealed record CardRevealed(string PlayerId, int GridIndex, int Value) : GameEvent;

public sealed record DrawPileRefilled(int DrawPileCount) : GameEvent;

public sealed record ColumnCleared(string PlayerId, int Column, int Value) : GameEvent;

/// <summary>The player revealed their whole grid: everyone else has one more turn.</summary>
public sealed record FinalTurnTriggered(string PlayerId) : GameEvent;

/// <summary>The turn passed; <paramref name="NextPlayerId"/> is to draw.</summary>
public sealed record TurnEnded(string NextPlayerId) : GameEvent;

/// <summary>Scores of a round; the trigger's points were doubled when <paramref name="PenalizedPlayerId"/> names them.</summary>
public sealed record RoundEnded(int RoundNumber, IReadOnlyList<RoundScore> Scores, string? FinalTurnTriggeredBy, string? PenalizedPlayerId) : GameEvent;

public sealed record GameEnded(IReadOnlyList<string> WinnerIds, IReadOnlyList<RoundScore> Standings) : GameEvent;

public sealed record RoundScore(string PlayerId, int RoundPoints, int TotalScore);
