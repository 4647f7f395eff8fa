/*
 * The five colour bands Card.Color maps values to, in rising value order.
 */
namespace FlipTwelve.Engine.Cards;

public enum CardColor
{
    Blue,
    LightBlue,
    Green,
    Yellow,
    Red,
}
