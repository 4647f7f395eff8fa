namespace FlipTwelve.CardArt;

/// <summary>Vorderfläche und Musterfarbe einer Kartenfarbe.</summary>
public sealed record CardColours(string Face, string Pattern);
