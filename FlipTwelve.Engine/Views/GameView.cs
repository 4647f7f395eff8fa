using FlipTwelve.Engine.State;

namespace FlipTwelve.Engine.Views;

/// <summary>
/// Anzeigemodell des Spiels aus Sicht eines einzelnen Spielers: der Tisch mit allen Spielern
/// und die Karte, die dieser Spieler gerade gezogen hat.
/// </summary>
public sealed record GameView(
    string GameId,
    GamePhase Phase,
    string? CurrentPlayerId,
    int RoundNumber,
    int DrawPileCount,
    int DiscardPileCount,
    int? TopDiscardValue,
    int? MyDrawnCardValue,
    bool MyDrawnCardCameFromDiscardPile,
    IReadOnlyList<PlayerView> Players);

/// <summary>Anzeigemodell eines Spielers: seine 12 Felder in fester Rasterfolge.</summary>
public sealed record PlayerView(
    string Id,
    string Name,
    int TotalScore,
    bool IsHost,
    bool HasRevealedAll,
    bool HasLeft,
    IReadOnlyList<SlotView> Grid);

/// <summary>Anzeigemodell eines Feldes.</summary>
/// <param name="Value">Der Punktwert, sobald die Karte aufgedeckt ist; sonst <c>null</c>.</param>
public sealed record SlotView(int? Value, SlotState State);
