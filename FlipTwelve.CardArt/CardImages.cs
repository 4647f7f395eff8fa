using FlipTwelve.Engine.Cards;

namespace FlipTwelve.CardArt;

/// <summary>
/// Die Dateinamen der gerenderten Bilder - dieselben Namen wie
/// <see cref="CardFiles"/>, nur auf .png.
/// </summary>
public static class CardImages
{
    public const string Back = "card_back.png";
    public const string None = "";

    public static string Front(int value) => Rename(CardFiles.FrontFileName(value));

    /// <summary>
    /// Drops the last four characters (".svg") and appends ".png", e.g. card_front_m1.svg becomes
    /// card_front_m1.png.
    /// </summary>
    static string Rename(string svgFileName) =>
        string.Concat(svgFileName.AsSpan(0, svgFileName.Length - 4), ".png");
}
