/*
 * Renders the card back as one SVG string: a rounded paper background, a diagonal lattice with
 * diamond stones clipped to the card outline, two stroked frames and a notched banner with the
 * lettering. Render writes everything into one StringBuilder. It opens the document with
 * Svg.Document and adds the clip path and background. It then calls AppendLattice, AppendFrames
 * and AppendBanner in that order, so later elements paint over earlier ones. Svg.Close has to come
 * last to end the root element. Because the random source has a fixed seed, the stones land in the
 * same places on every call.
 */
using System.Text;

namespace FlipTwelve.CardArt;

/// <summary>
/// Die Kartenrückseite: ein Gitter aus schrägen Linien mit zufällig
/// gesetzten Rautensteinen, zwei Rahmen und groß der Schriftzug FLIP12 auf
/// dem Band. Ein fester Seed hält die Datei reproduzierbar.
/// </summary>
public static class CardBack
{
    /// <summary>
    /// Insets are measured from each card edge in SVG user units: the outer frame sits at 9, the
    /// inner frame at 15 and the lattice bounds at 21.
    /// </summary>
    const double OuterFrameInset = 9;
    const double InnerFrameInset = 15;
    const double LatticeInset = 21;
    /// <summary>
    /// LatticeStep spaces both the lattice lines and the stone grid.
    /// </summary>
    const double LatticeStep = 26;
    /// <summary>
    /// Half of a stone's diagonal, so each diamond spans 8.4 units across and 8.4 units down.
    /// </summary>
    const double StoneHalf = 4.2;
    /// <summary>
    /// Banner height, and how far the V notches cut inward at both ends.
    /// </summary>
    const double BannerHeight = 54;
    const double BannerNotch = 13;

    public static string Render()
    {
        var svg = Svg.Document(new StringBuilder());
        svg.AppendLine($"  <clipPath id=\"card\"><rect x=\"0\" y=\"0\" width=\"{CardGeometry.Width}\" height=\"{CardGeometry.Height}\" " +
                       $"rx=\"{CardGeometry.CornerRadius}\" /></clipPath>");
        // Drawn outside the clipped group, so it carries its own rounded corners.
        Svg.Rect(svg, 0, 0, CardGeometry.Width, CardGeometry.Height, CardPalette.BackPaper,
            CardGeometry.CornerRadius, cssClass: "face");
        // Lattice lines run out past the card sides, so this group is clipped to the rounded
        // outline defined above.
        svg.AppendLine("  <g clip-path=\"url(#card)\">");
        AppendLattice(svg);
        svg.AppendLine("  </g>");
        // Frames and banner come after the group and are not clipped; the banner is drawn last and
        // covers the frames where it crosses them.
        AppendFrames(svg);
        AppendBanner(svg);
        return Svg.Close(svg).ToString();
    }

    static void AppendFrames(StringBuilder svg)
    {
        Svg.Rect(svg, OuterFrameInset, OuterFrameInset,
            CardGeometry.Width - 2 * OuterFrameInset,
            CardGeometry.Height - 2 * OuterFrameInset,
            "none", 9, CardPalette.BackInk, 2.6, "frame");
        Svg.Rect(svg, InnerFrameInset, InnerFrameInset,
            CardGeometry.Width - 2 * InnerFrameInset,
            CardGeometry.Height - 2 * InnerFrameInset,
            "none", 5, CardPalette.BackInk, 1.4, "frame");
    }

    // Das Kernstück: ein Gitter aus schrägen Linien, darüber in einem festen
    // Raster zufällig gesetzte Rautensteine. Der feste Seed hält die Datei
    // bei jedem Neubau gleich.
    static void AppendLattice(StringBuilder svg)
    {
        // Next is called once per grid point in row-then-column order, so changing the grid size
        // or the loop order moves every stone.
        var random = new Random(Seed: 1912);
        const double left = LatticeInset;
        // With Width 200 and Height 312 the bounds are left 21, right 179, top 21 and bottom 291.
        const double right = CardGeometry.Width - LatticeInset;
        const double top = LatticeInset;
        const double bottom = CardGeometry.Height - LatticeInset;

        // Die Linien kommen zuerst, die Steine liegen über ihnen.
        for (double startX = -CardGeometry.Height; startX < CardGeometry.Width + CardGeometry.Height; startX += LatticeStep)
        {
            // Each line spans 270 units in both x and y, so it runs at 45 degrees. Start points
            // from -312 up to 494 give 32 pairs of lines. Their horizontal overflow is cut only by
            // the card clip, not by the lattice insets.
            Svg.Line(svg, startX, top, startX + (bottom - top), bottom,
                CardPalette.BackInk, 1.5, "lattice");
            // Mirror of the line above, rising from the bottom bound to the top bound.
            Svg.Line(svg, startX, bottom, startX + (bottom - top), top,
                CardPalette.BackInk, 1.5, "lattice");
        }
        // Rows 21 to 281 and columns 21 to 177 form an 11 by 7 grid of 77 candidate points.
        for (var row = top; row <= bottom; row += LatticeStep)
        {
            for (var column = left; column <= right; column += LatticeStep)
            {
                // A roll of 0 out of 0, 1 and 2 leaves the point empty, so about a third of the
                // grid stays bare.
                if (random.Next(3) == 0)
                {
                    continue;
                }
                // Diamond with its tips 4.2 units above, right of, below and left of the point. It
                // is filled with the paper colour so it hides the lattice lines beneath it.
                Svg.Path(svg,
                    $"M {CardGeometry.N(column)} {CardGeometry.N(row - StoneHalf)} " +
                    $"L {CardGeometry.N(column + StoneHalf)} {CardGeometry.N(row)} " +
                    $"L {CardGeometry.N(column)} {CardGeometry.N(row + StoneHalf)} " +
                    $"L {CardGeometry.N(column - StoneHalf)} {CardGeometry.N(row)} Z",
                    CardPalette.BackPaper, CardPalette.BackInk, 1.4, "lattice");
            }
        }
    }

    static void AppendBanner(StringBuilder svg)
    {
        // Top 129 and bottom 183 put the middle at 156; left 12 and right 188 make the banner
        // symmetric about x = 100.
        const double top = 129;
        const double bottom = top + BannerHeight;
        const double bannerLeft = 12;
        const double faceRight = 188;
        const double middle = (top + bottom) / 2;
        // Traced: from (12,129) to (188,129), in to the notch at (175,156), out to (188,183), back
        // to (12,183) and in to (25,156) before closing.
        var path = $"M {CardGeometry.N(bannerLeft)} {CardGeometry.N(top)} " +
                   $"L {CardGeometry.N(faceRight)} {CardGeometry.N(top)} " +
                   $"L {CardGeometry.N(faceRight - BannerNotch)} {CardGeometry.N(middle)} " +
                   $"L {CardGeometry.N(faceRight)} {CardGeometry.N(bottom)} " +
                   $"L {CardGeometry.N(bannerLeft)} {CardGeometry.N(bottom)} " +
                   $"L {CardGeometry.N(bannerLeft + BannerNotch)} {CardGeometry.N(middle)} Z";
        // Ink fill with a paper-coloured stroke.
        Svg.Path(svg, path, CardPalette.BackInk, CardPalette.BackPaper, 2.4, "banner");
        // Centred at x = 100; the central baseline puts the text on the banner's middle line. The
        // fixed text needs no escaping.
        svg.AppendLine(
            $"  <text x=\"{CardGeometry.N(CardGeometry.Width / 2)}\" y=\"{CardGeometry.N(middle)}\" " +
            $"font-family=\"Arial Black, Arial, Helvetica, sans-serif\" font-size=\"30\" font-weight=\"900\" " +
            $"letter-spacing=\"1\" text-anchor=\"middle\" dominant-baseline=\"central\" " +
            $"fill=\"{CardPalette.BackPaper}\">FLIP12</text>");
    }
}
