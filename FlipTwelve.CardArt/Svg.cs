/*
 * Writes SVG markup into a StringBuilder, one element per line, and formats every number through
 * CardGeometry.N. Callers open a document with Document, append shapes, groups and text, and
 * finish with Close. Group and EndGroup must be paired by the caller. Optional stroke and class
 * attributes are left out rather than written empty. Colours, path data and transforms are
 * inserted as given; only text content goes through Escape. Each writer returns the builder so
 * calls can be chained.
 */
using System.Text;

namespace FlipTwelve.CardArt;

/// <summary>
/// Schreibt Karten als Vektorgrafik (SVG).
/// </summary>
internal static class Svg
{
    /// <summary>
    /// Width and height match the viewBox, so one user unit maps to one pixel at natural size. The
    /// root element stays open until Close.
    /// </summary>
    public static StringBuilder Document(this StringBuilder builder)
    {
        builder.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        builder.AppendLine($"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 {CardGeometry.Width} {CardGeometry.Height}\" " +
                           $"width=\"{CardGeometry.Width}\" height=\"{CardGeometry.Height}\">");
        return builder;
    }

    /// <summary>
    /// Must be the last call, because anything appended after it falls outside the root element.
    /// </summary>
    public static StringBuilder Close(this StringBuilder builder) => builder.AppendLine("</svg>");

    public static StringBuilder Rect(this StringBuilder builder, double x, double y,
                                     double width, double height, string fill, double radius = 0,
                                     string? stroke = null, double strokeWidth = 0, string? cssClass = null)
    {
        builder.Append($"  <rect x=\"{CardGeometry.N(x)}\" y=\"{CardGeometry.N(y)}\" " +
                       $"width=\"{CardGeometry.N(width)}\" height=\"{CardGeometry.N(height)}\"");
        // A radius of 0 or below writes no rx, which gives square corners.
        if (radius > 0)
        {
            builder.Append($" rx=\"{CardGeometry.N(radius)}\"");
        }
        // The fill is written exactly as given here, unlike Circle and Path, which turn null into
        // none.
        builder.Append($" fill=\"{fill}\"");
        // The stroke is added only when it is not null; a stroke width without a stroke is
        // dropped.
        AppendStroke(builder, stroke, strokeWidth);
        AppendClass(builder, cssClass);
        return builder.AppendLine(" />");
    }

    public static StringBuilder Circle(this StringBuilder builder, double cx, double cy, double r,
                                       string? fill, string? stroke = null, double strokeWidth = 0,
                                       string? cssClass = null)
    {
        builder.Append($"  <circle cx=\"{CardGeometry.N(cx)}\" cy=\"{CardGeometry.N(cy)}\" r=\"{CardGeometry.N(r)}\" " +
                       $"fill=\"{fill ?? "none"}\"");
        AppendStroke(builder, stroke, strokeWidth);
        AppendClass(builder, cssClass);
        return builder.AppendLine(" />");
    }

    public static StringBuilder Ellipse(this StringBuilder builder, double cx, double cy,
                                        double rx, double ry, string fill, string? cssClass = null)
    {
        // An ellipse gets neither a stroke nor a stroke width.
        builder.Append($"  <ellipse cx=\"{CardGeometry.N(cx)}\" cy=\"{CardGeometry.N(cy)}\" " +
                       $"rx=\"{CardGeometry.N(rx)}\" ry=\"{CardGeometry.N(ry)}\" fill=\"{fill}\"");
        AppendClass(builder, cssClass);
        return builder.AppendLine(" />");
    }

    public static StringBuilder Line(this StringBuilder builder, double x1, double y1, double x2, double y2,
                                     string stroke, double strokeWidth, string? cssClass = null)
    {
        // A line has no fill, so the stroke is required, and the caps are always round.
        builder.Append($"  <line x1=\"{CardGeometry.N(x1)}\" y1=\"{CardGeometry.N(y1)}\" x2=\"{CardGeometry.N(x2)}\" y2=\"{CardGeometry.N(y2)}\" " +
                       $"stroke=\"{stroke}\" stroke-width=\"{CardGeometry.N(strokeWidth)}\" stroke-linecap=\"round\"");
        AppendClass(builder, cssClass);
        return builder.AppendLine(" />");
    }

    public static StringBuilder Path(this StringBuilder builder, string data, string? fill,
                                     string? stroke = null, double strokeWidth = 0, string? cssClass = null)
    {
        // Path data goes in verbatim; callers format its numbers with CardGeometry.N themselves.
        builder.Append($"  <path d=\"{data}\" fill=\"{fill ?? "none"}\"");
        AppendStroke(builder, stroke, strokeWidth);
        AppendClass(builder, cssClass);
        return builder.AppendLine(" />");
    }

    /// <summary>Zentrierter Text mit breitem Rand in fremder Farbe:
    /// der Rand liegt als Grund darunter, die Schriftfarbe obenauf.</summary>
    public static StringBuilder OutlinedText(this StringBuilder builder, double x, double y,
                                             string content, double fontSize, string fill,
                                             string outline, double outlineWidth, string? transform = null)
    {
        // Both text elements share this prefix, so they sit at exactly the same position and size.
        var prefix = $"x=\"{CardGeometry.N(x)}\" y=\"{CardGeometry.N(y)}\" " +
                     $"font-family=\"Arial Black, Arial, Helvetica, sans-serif\" " +
                     $"font-size=\"{CardGeometry.N(fontSize)}\" font-weight=\"900\" text-anchor=\"middle\" " +
                     $"dominant-baseline=\"central\"";
        var transformText = transform is null ? string.Empty : $" transform=\"{transform}\"";
        // The outline copy comes first. Its stroke is centred on the glyph edges, so the filled
        // copy drawn over it hides the inner half. A width of 9, for example, shows about 4.5
        // outside the letters.
        builder.AppendLine($"  <text {prefix} fill=\"none\" stroke=\"{outline}\" stroke-width=\"{CardGeometry.N(outlineWidth)}\" " +
                           $"stroke-linejoin=\"round\"{transformText}>{Escape(content)}</text>");
        // Drawn second so the fill colour lies on top of the outline stroke.
        builder.AppendLine($"  <text {prefix} fill=\"{fill}\"{transformText}>{Escape(content)}</text>");
        return builder;
    }

    /// <summary>
    /// Each Group needs a matching EndGroup from the caller; nothing here tracks nesting.
    /// </summary>
    public static StringBuilder Group(this StringBuilder builder, string? transform = null) =>
        builder.AppendLine(transform is null ? "  <g>" : $"  <g transform=\"{transform}\">");

    public static StringBuilder EndGroup(this StringBuilder builder) => builder.AppendLine("  </g>");

    /// <summary>Maskiert &amp;, &lt; und &gt; für Textinhalt.</summary>
    public static string Escape(string value) =>
        value.Replace("&", "&amp;", StringComparison.Ordinal)
             .Replace("<", "&lt;", StringComparison.Ordinal)
             .Replace(">", "&gt;", StringComparison.Ordinal);

    /// <summary>
    /// With a non-null stroke the width is always written, even when it is 0.
    /// </summary>
    static void AppendStroke(StringBuilder builder, string? stroke, double strokeWidth)
    {
        if (stroke is not null)
        {
            builder.Append($" stroke=\"{stroke}\" stroke-width=\"{CardGeometry.N(strokeWidth)}\"");
        }
    }

    /// <summary>
    /// The class name is inserted unescaped, and a null class writes nothing.
    /// </summary>
    static void AppendClass(StringBuilder builder, string? cssClass)
    {
        if (cssClass is not null)
        {
            builder.Append($" class=\"{cssClass}\"");
        }
    }
}
