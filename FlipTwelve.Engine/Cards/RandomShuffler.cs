/*
 * Fisher–Yates in-place shuffle over the shared or a seeded generator.
 */
namespace FlipTwelve.Engine.Cards;

public sealed class RandomShuffler : IShuffler
{
    private readonly Random _random;

    public RandomShuffler() => _random = Random.Shared;

    public RandomShuffler(int seed) => _random = new Random(seed);

    public void Shuffle<T>(IList<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        for (var i = items.Count - 1; i > 0; i--)
        {
            // Next(i + 1) returns 0 to i inclusive, so an item may keep its place.
            var j = _random.Next(i + 1);
            (items[i], items[j]) = (items[j], items[i]);
        }
    }
}
