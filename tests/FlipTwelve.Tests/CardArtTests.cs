/*
 * Checks the generated card art: the full set written to disk parses as SVG, and a rendered front
 * takes its face fill from a band of values.
 */
using System.Xml.Linq;
using FlipTwelve.CardArt;

namespace FlipTwelve.Tests;

public class CardArtTests
{
    [Fact]
    public void WriteAll_writes_fifteen_fronts_and_the_back_as_svg()
    {
        // A fresh folder per run keeps the file count free of other files; it is deleted only if
        // every assertion before the delete passes.
        var directory = Path.Combine(Path.GetTempPath(), "flip12-art-" + Guid.NewGuid().ToString("N"));
        var names = CardFiles.WriteAll(directory);

        Assert.Equal(16, names.Count);
        Assert.Equal(16, Directory.GetFiles(directory, "*.svg").Length);
        foreach (var name in names)
        {
            Assert.Equal("svg", XDocument.Load(Path.Combine(directory, name)).Root!.Name.LocalName);
        }
        Assert.Equal("card_front_m2.png", CardImages.Front(-2));
        Directory.Delete(directory, true);
    }

    /// <summary>
    /// Each fill band is checked at both ends: -2 and -1, 0 alone, 1 to 4, 5 to 8, and 9 to 12.
    /// </summary>
    [Theory]
    [InlineData(-2, "#2C5FA8")]
    [InlineData(-1, "#2C5FA8")]
    [InlineData(0, "#31AFBE")]
    [InlineData(1, "#7DBE43")]
    [InlineData(4, "#7DBE43")]
    [InlineData(5, "#EFBE33")]
    [InlineData(8, "#EFBE33")]
    [InlineData(9, "#C93727")]
    [InlineData(12, "#C93727")]
    public void A_fronts_face_colour_follows_its_value(int value, string face)
    {
        var svg = XDocument.Parse(CardFront.Render(value));
        var faceRect = svg.Descendants().First(e => (string?)e.Attribute("class") == "face");

        Assert.Equal(face, (string?)faceRect.Attribute("fill"));
    }
}
