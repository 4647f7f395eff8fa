/*
 * Builds the standard deck unshuffled, grouped by ascending value.
 */
namespace FlipTwelve.Engine.Cards;

public static class Deck
{
    public const int StandardSize = 150;

    public static List<Card> CreateStandard()
    {
        var cards = new List<Card>(StandardSize);
        void AddCopies(int value, int count)
        {
            for (var i = 0; i < count; i++)
            {
                cards.Add(new Card(value));
            }
        }

        AddCopies(-2, 5);
        AddCopies(-1, 10);
        AddCopies(0, 15);
        // 5 + 10 + 15 plus 12 values × 10 gives 150, exactly StandardSize, so the list never
        // resizes.
        for (var value = 1; value <= 12; value++)
        {
            AddCopies(value, 10);
        }

        return cards;
    }
}
