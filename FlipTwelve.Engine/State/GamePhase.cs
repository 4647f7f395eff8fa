/*
 * Game stages, from waiting for players through turns to game end.
 */
namespace FlipTwelve.Engine.State;

public enum GamePhase
{
    WaitingForPlayers,
    InitialReveal,
    TurnDraw,
    TurnPlace,
    RoundEnded,
    GameEnded,
}
