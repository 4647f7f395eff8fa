/*
 * Abstracts in-place list shuffling so callers can choose the randomness source.
 */
namespace FlipTwelve.Engine.Cards;

public interface IShuffler
{
    void Shuffle<T>(IList<T> items);
}
