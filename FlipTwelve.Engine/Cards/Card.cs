namespace FlipTwelve.Engine.Cards;

/// <summary>
/// A single numbered card.
/// </summary>
public readonly record struct Card(int Value)
{
    /// <summary>Values rise through the colours: -2 and -1, 0, 1 to 4, 5 to 8, 9 to 12.</summary>
    public CardColor Color => Value switch
    {
        < 0 => CardColor.Blue,
        0 => CardColor.LightBlue,
        <= 4 => CardColor.Green,
        <= 8 => CardColor.Yellow,
        _ => CardColor.Red,
    };
}
