namespace FlipTwelve.Engine.Cards;

/// <summary>
/// A single numbered card.
/// </summary>
public record Card(int Value);
