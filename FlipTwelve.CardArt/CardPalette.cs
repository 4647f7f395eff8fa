using FlipTwelve.Engine.Cards;

namespace FlipTwelve.CardArt;

/// <summary>
/// Die einzigen Farben der Karten.
/// </summary>
public static class CardPalette
{
    /// <summary>
    /// Ink and Paper are the same on every front. Only face and pattern change with the colour.
    /// </summary>
    public const string Ink = "#101010";
    public const string Paper = "#FFFFFF";

    /// <summary>Das Papier der Rückseite: warmes, leicht getöntes Weiß.</summary>
    public const string BackPaper = "#FBFAF7";

    /// <summary>Die Tinte der Rückseite: tiefer Marineton.</summary>
    public const string BackInk = "#1D3A5F";

    /// <summary>Vorderfläche und Muster einer Farbe.</summary>
    public static CardColours For(CardColor color) => color switch
    {
        CardColor.Blue => new CardColours("#2C5FA8", "#24508D"),
        CardColor.LightBlue => new CardColours("#31AFBE", "#2894A1"),
        CardColor.Green => new CardColours("#7DBE43", "#6AA338"),
        CardColor.Yellow => new CardColours("#EFBE33", "#D6A526"),
        CardColor.Red => new CardColours("#C93727", "#AC2C1E"),
        _ => throw new ArgumentOutOfRangeException(nameof(color), color, "Unbekannter Farbbereich."),
    };

    /// <summary>
    /// The value goes through Card, so the value-to-colour mapping matches CardFront exactly.
    /// </summary>
    public static CardColours For(int value) => For(new Card(value).Color);
}
