namespace FlipTwelve.Engine.State;

/// <summary>
/// Ein Feld im 4&times;3-Raster: Eine Karte mit ihrem Sichtzustand. <see cref="Cleared"/> markiert
/// ein ausgeschiedenes Feld ohne Karte; es zaehlt mit null Punkten.
/// </summary>
public readonly record struct GridSlot
{
    /// <summary>
    /// Has no card, so Points is 0 and Revealed returns it unchanged.
    /// </summary>
    public static readonly GridSlot Cleared = new(null, SlotState.Cleared);

    /// <summary>
    /// Private, so slots are built only through the factories. FaceDown and FaceUp always carry a
    /// card.
    /// </summary>
    private GridSlot(Engine.Cards.Card? card, SlotState state)
    {
        Card = card;
        State = state;
    }

    public static GridSlot FaceDown(Cards.Card card) => new(card, SlotState.FaceDown);

    public static GridSlot FaceUp(Cards.Card card) => new(card, SlotState.FaceUp);

    /// <summary>
    /// Among factory-built slots, this is null only for Cleared.
    /// </summary>
    public Cards.Card? Card { get; }

    public SlotState State { get; }

    public bool IsFaceDown => State == SlotState.FaceDown;

    public bool IsFaceUp => State == SlotState.FaceUp;

    public bool IsCleared => State == SlotState.Cleared;

    /// <summary>Punktwert der Karte unabhaengig vom Sichtzustand; ein Feld ohne Karte zaehlt null.</summary>
    public int Points => Card?.Value ?? 0;

    /// <summary>Liefert eine aufgedeckte Version dieses Feldes; nicht verdeckte Felder bleiben unveraendert.</summary>
    public GridSlot Revealed() => IsFaceDown ? FaceUp(Card!.Value) : this;
}
