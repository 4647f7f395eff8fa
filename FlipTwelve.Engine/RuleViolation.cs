/*
 * Reasons an action can break the rules, spanning lobby, turn order, grid slots and discards.
 */
namespace FlipTwelve.Engine;

public enum RuleViolation
{
    UnknownPlayer,
    PlayerAlreadyJoined,
    GameFull,
    TooFewPlayers,
    NotTheHost,
    GameAlreadyStarted,
    WrongPhase,
    NotYourTurn,
    InvalidGridIndex,
    SlotAlreadyFaceUp,
    SlotCleared,
    InitialRevealAlreadyDone,
    CannotDiscardCardTakenFromDiscardPile,
    PlayerAlreadyLeft,
}
