namespace FlipTwelve.CardArt;

/// <summary>Dateinamen und Anlage des Datensatzes (Werte -2 bis 12).</summary>
public static class CardFiles
{
    public const string BackFileName = "card_back.svg";

    /// <summary>
    /// The inclusive range -2..12 gives 15 fronts, and the back makes 16 files.
    /// </summary>
    const int MinValue = -2;
    const int MaxValue = 12;

    /// <summary>Die Vorderfläche einer Zahl: "card_front_3.svg", "card_front_m1.svg".</summary>
    public static string FrontFileName(int value) =>
        value >= 0 ? $"card_front_{value}.svg" : $"card_front_m{-value}.svg";

    /// <summary>Schreibt alle 16 Dateien in den Ordner und liefert ihre Namen.</summary>
    public static IReadOnlyList<string> WriteAll(string directory)
    {
        // CreateDirectory is a no-op if the folder exists. WriteAllText overwrites existing files.
        Directory.CreateDirectory(directory);
        var names = new List<string>();
        for (var value = MinValue; value <= MaxValue; value++)
        {
            var name = FrontFileName(value);
            File.WriteAllText(Path.Combine(directory, name), CardFront.Render(value));
            names.Add(name);
        }
        // The back is written last, so the returned list holds the fronts in ascending value
        // order, then the back.
        File.WriteAllText(Path.Combine(directory, BackFileName), CardBack.Render());
        names.Add(BackFileName);
        return names;
    }
}
