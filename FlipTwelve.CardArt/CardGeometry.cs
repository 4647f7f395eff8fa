using System.Globalization;

namespace FlipTwelve.CardArt;

/// <summary>Maße und Zahlenformat der Karte (200 x 312).</summary>
public static class CardGeometry
{
    /// <summary>
    /// These also set the SVG viewBox and pixel size, so one unit is one pixel.
    /// </summary>
    public const int Width = 200;
    public const int Height = 312;
    /// <summary>
    /// Shared by the background rectangle and the clip path so their corners coincide.
    /// </summary>
    public const int CornerRadius = 14;
    public const int Margin = 7;

    /// <summary>Fließkommazahl mit höchstens zwei Nachkommastellen, Punkt statt
    /// Komma, keine nachgestellten Nullen - gemeinsames Format der Grafiken.</summary>
    public static string N(double value) =>
        Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
}
