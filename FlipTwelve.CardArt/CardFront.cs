/*
 * Renders the face of one card value as an SVG string. Render builds a Card from the value and
 * looks up its face and pattern colours with CardPalette.For. It then writes the clip path and the
 * coloured background. Inside the clipped group it adds, in paint order, the random shape pattern,
 * the big outlined number with its bar, and two corner ovals. The pattern's random source is
 * seeded from the value, so each value gets its own pattern and repeated calls give the same file.
 */
using System.Globalization;
using System.Text;
using FlipTwelve.Engine.Cards;

namespace FlipTwelve.CardArt;

/// <summary>
/// Eine Vorderfläche: das farbige Feld trägt ein Muster aus geschachtelten
/// Formen in der Musterfarbe, mittig groß die Wertzahl mit einem Balken
/// darunter. Links oben liegt ein Oval mit der Zahl, rechts unten dasselbe
/// um 180 Grad gedreht.
/// </summary>
public static class CardFront
{
    /// <summary>
    /// Font size of the big number and the y position of its centre.
    /// </summary>
    const double NumberSize = 132;
    const double NumberCenterY = 148;
    /// <summary>
    /// The big bar is 96 by 13 and its top sits 74 below the number's centre, which puts it at x =
    /// (200 - 96) / 2 = 52 and y = 148 + 74 = 222.
    /// </summary>
    const double BarWidth = 96;
    const double BarHeight = 13;
    const double BarGap = 74;
    /// <summary>
    /// The oval is centred 36 from both edges, so with a horizontal radius of 50 it reaches past
    /// the card side and is cut off by the clip.
    /// </summary>
    const double OvalRadiusX = 50;
    const double OvalRadiusY = 36;
    const double OvalCenter = 36;
    const double SmallNumberSize = 40;

    public static string Render(int value)
    {
        var card = new Card(value);
        var colours = CardPalette.For(card.Color);
        // Invariant formatting keeps the minus sign of -1 and -2 the same under any culture. The
        // same text feeds the big number and both ovals.
        var numberText = value.ToString(CultureInfo.InvariantCulture);

        var svg = Svg.Document(new StringBuilder());
        svg.AppendLine($"  <clipPath id=\"card\"><rect x=\"0\" y=\"0\" width=\"{CardGeometry.Width}\" height=\"{CardGeometry.Height}\" " +
                       $"rx=\"{CardGeometry.CornerRadius}\" /></clipPath>");
        Svg.Rect(svg, 0, 0, CardGeometry.Width, CardGeometry.Height, colours.Face,
            CardGeometry.CornerRadius, cssClass: "face");
        svg.AppendLine("  <g clip-path=\"url(#card)\">");
        // Paint order matters: the pattern goes first, and the number and ovals are drawn on top
        // of it.
        AppendPattern(svg, value, colours.Pattern);
        AppendBigNumber(svg, numberText);
        AppendCornerOval(svg, numberText, OvalCenter, OvalCenter, rotated: false);
        // Mirror position of the first oval: (200 - 36, 312 - 36) = (164, 276).
        AppendCornerOval(svg, numberText, CardGeometry.Width - OvalCenter, CardGeometry.Height - OvalCenter, rotated: true);
        svg.AppendLine("  </g>");
        return Svg.Close(svg).ToString();
    }

    // Dasselbe Muster auf jeder Farbe, nur in der Musterfarbe: sechs Reihen
    // aus vier Formen mit festem Seed je Wert (deterministische Ausgabe).
    static void AppendPattern(StringBuilder svg, int value, string colour)
    {
        // Seed 9000 + value, e.g. 8998 for -2, gives each value its own stable pattern.
        var random = new Random(Seed: 9000 + value);
        // Four columns of 50 and six rows of 52 cover exactly 200 by 312.
        const double columnWidth = CardGeometry.Width / 4;
        const double rowHeight = 52;
        for (var row = 0; row < 6; row++)
        {
            for (var column = 0; column < 4; column++)
            {
                // Next(-9, 10) moves each centre by -9 to 9; the cell at row 0, column 0 is
                // centred near (25, 26).
                var centerX = (column + 0.5) * columnWidth + random.Next(-9, 10);
                var centerY = (row + 0.5) * rowHeight + random.Next(-9, 10);
                // A cell has 3 to 5 layers spaced 5 to just under 8 apart, so the outer shape can
                // reach almost 40 and overlap its neighbours. The five random calls per cell come
                // in a fixed order, and reordering them changes every pattern.
                var layers = random.Next(3, 6);
                var step = 5 + random.NextDouble() * 3;
                if (random.Next(2) == 0)
                {
                    // konzentrische Kreise
                    for (var layer = 1; layer <= layers; layer++)
                    {
                        // Svg.Circle turns a null fill into none, so only the rings show.
                        Svg.Circle(svg, centerX, centerY, layer * step,
                            null, colour, 2.4, "pattern");
                    }
                }
                else
                {
                    // konzentrische Quadrate
                    for (var layer = 1; layer <= layers; layer++)
                    {
                        // The side is twice the layer radius, so each square encloses the circle
                        // of the same layer.
                        var side = layer * step * 2;
                        Svg.Rect(svg, centerX - side / 2, centerY - side / 2, side, side,
                            "none", 1.5, colour, 2.4, "pattern");
                    }
                }
            }
        }
    }

    static void AppendBigNumber(StringBuilder svg, string text)
    {
        // Paper outline 9 wide under ink-coloured digits, centred at (100, 148).
        Svg.OutlinedText(svg, CardGeometry.Width / 2, NumberCenterY, text, NumberSize,
            CardPalette.Ink, CardPalette.Paper, 9);
        AppendBar(svg, (CardGeometry.Width - BarWidth) / 2, NumberCenterY + BarGap, BarWidth, BarHeight);
    }

    static void AppendCornerOval(StringBuilder svg, string text, double cx, double cy, bool rotated)
    {
        // Rotating 180 degrees about the oval centre turns the lower-right copy upside down in
        // place; without a transform a plain group is written.
        Svg.Group(svg, rotated ? $"rotate(180 {CardGeometry.N(cx)} {CardGeometry.N(cy)})" : null);
        Svg.Ellipse(svg, cx, cy, OvalRadiusX, OvalRadiusY, CardPalette.Paper);
        // The digits sit 6 above the centre to leave room for the small bar at cy + 17.
        svg.AppendLine(
            $"    <text x=\"{CardGeometry.N(cx)}\" y=\"{CardGeometry.N(cy - 6)}\" " +
            $"font-family=\"Arial Black, Arial, Helvetica, sans-serif\" " +
            $"font-size=\"{CardGeometry.N(SmallNumberSize)}\" font-weight=\"900\" text-anchor=\"middle\" " +
            $"dominant-baseline=\"central\" fill=\"{CardPalette.Ink}\">{Svg.Escape(text)}</text>");
        // The bar is 34 wide and starts at cx - 17, so it is centred under the digits.
        AppendBar(svg, cx - 17, cy + 17, 34, 5.5);
        Svg.EndGroup(svg);
    }

    static void AppendBar(StringBuilder svg, double x, double y, double width, double height)
    {
        // A corner radius of half the height gives round ends. The paper outline scales with the
        // height: 13 / 2.6 = 5 for the big bar, and 5.5 / 2.6 rounds to 2.12 for the small one.
        Svg.Rect(svg, x, y, width, height, CardPalette.Ink, height / 2,
            CardPalette.Paper, height / 2.6, "bar");
    }
}
