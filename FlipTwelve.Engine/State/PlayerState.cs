namespace FlipTwelve.Engine.State;

using FlipTwelve.Engine.Cards;

/// <summary>
/// Der Zustand eines Spielers am Tisch: Sein Raster, seinen Gesamtstand und Verbleib am Tisch.
/// </summary>
internal sealed class PlayerState
{
    public PlayerState(string id, string name)
    {
        Id = id;
        Name = name;
        // Until Deal runs, every entry is a default GridSlot with no card.
        Slots = new GridSlot[Grid.Size];
    }

    public string Id { get; }

    public string Name { get; }

    /// <summary>Immer genau <see cref="Grid.Size"/> Eintraege; ausgeschiedene Felder sind <see cref="GridSlot.Cleared"/>.</summary>
    public GridSlot[] Slots { get; }

    public int TotalScore { get; set; }

    /// <summary>Der Spieler hat den Tisch verlassen.</summary>
    public bool HasLeft { get; set; }

    /// <summary>Punktestand der letzten Runde.</summary>
    public int LastRoundPoints { get; set; }

    /// <summary>Kein Feld ist mehr verdeckt.</summary>
    public bool HasRevealedAll => Slots.All(slot => !slot.IsFaceDown);

    /// <summary>
    /// Summe der aufgedeckten Felder.
    /// Verdeckte Felder zaehlen hier nicht mit - im Gegensatz zu <see cref="TotalPoints"/>.
    /// </summary>
    public int RevealedPoints =>
        Slots.Where(slot => slot.IsFaceUp).Sum(slot => slot.Points);

    /// <summary>Summe aller Felder einschliesslich verdeckter.</summary>
    public int TotalPoints => Slots.Sum(slot => slot.Points);

    /// <summary>Legt die Karten als 12 verdeckte Felder aus.</summary>
    public void Deal(IReadOnlyList<Card> cards)
    {
        // Reads exactly the first Grid.Size cards and ignores any extra. With fewer cards the list
        // index fails partway, and the earlier slots stay dealt.
        for (var i = 0; i < Grid.Size; i++)
        {
            Slots[i] = GridSlot.FaceDown(cards[i]);
        }
    }
}
