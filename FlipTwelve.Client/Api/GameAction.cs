namespace FlipTwelve.Client.Api;

/// <summary>The moves sent as POST games/{secretCode}/{action}.</summary>
public enum GameAction
{
    Start,
    Reveal,
    Draw,
    TakeDiscard,
    Place,
    DiscardReveal,
    NextRound,
    Leave,
}
