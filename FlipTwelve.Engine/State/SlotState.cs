/*
 * Whether a grid slot is face down, face up or cleared.
 */
namespace FlipTwelve.Engine.State;

public enum SlotState
{
    FaceDown,
    FaceUp,
    Cleared,
}
