namespace FlipTwelve.Engine.State;

/// <summary>Konfiguration einer einzelnen Partie.</summary>
public sealed record GameSettings
{
    /// <summary>Mindestanzahl eines Spiels - ein Einzelspieler kann keine Partie fuehren.</summary>
    public const int AbsoluteMinPlayers = 2;

    /// <summary>Hoechstzahl der Spieler einer Partie.</summary>
    public const int AbsoluteMaxPlayers = 4;

    /// <summary>Kurzkennung des Spiels: sechs zufaellige Zeichen in Grossbuchstaben.</summary>
    public string GameId { get; init; } = Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();

    /// <summary>Mindestanzahl der Spieler, nicht unter <see cref="AbsoluteMinPlayers"/>.</summary>
    public int MinPlayers { get; init; } = AbsoluteMinPlayers;

    /// <summary>
    /// Upper player limit, capped at AbsoluteMaxPlayers. Like the other settings, it is checked
    /// only when Validate runs, so init alone accepts any value.
    /// </summary>
    public int MaxPlayers { get; init; } = AbsoluteMaxPlayers;

    /// <summary>Zielpunktzahl der Partie.</summary>
    public int TargetScore { get; init; } = 100;

    /// <summary>
    /// The checks run in order and throw on the first broken rule. MinPlayers equal to MaxPlayers
    /// passes, for example 3 and 3.
    /// </summary>
    internal void Validate()
    {
        if (MinPlayers < AbsoluteMinPlayers)
            throw new ArgumentOutOfRangeException(nameof(MinPlayers), MinPlayers, $"Mindestens {AbsoluteMinPlayers} Spieler.");
        if (MaxPlayers > AbsoluteMaxPlayers)
            throw new ArgumentOutOfRangeException(nameof(MaxPlayers), MaxPlayers, $"Hoechstens {AbsoluteMaxPlayers} Spieler.");
        if (MinPlayers > MaxPlayers)
            throw new ArgumentOutOfRangeException(nameof(MinPlayers), MinPlayers, "MinPlayers darf MaxPlayers nicht ueberschreiten.");
        // Zero is rejected as well as negative targets.
        if (TargetScore <= 0)
            throw new ArgumentOutOfRangeException(nameof(TargetScore), TargetScore, "Zielpunktzahl muss positiv sein.");
    }
}
