/*
 * Exercises the game engine directly, without the server: seating and starting, the two-card
 * opening reveal and the choice of starter, drawing, placing and discarding, column clearing, the
 * final turn and round scoring, leaving, refilling the draw pile and settings checks. Most tests
 * fix the deal with StackedShuffler so every card value is known, while the rest use a seeded
 * RandomShuffler. The engine's calls return results whose Success, Error and Events the tests
 * inspect, and state is read through ViewFor.
 */
using FlipTwelve.Engine;
using FlipTwelve.Engine.Cards;
using FlipTwelve.Engine.Events;
using FlipTwelve.Engine.State;

namespace FlipTwelve.Tests;

public class EngineTests
{
    /// <summary>Moves the given values to the top of a fresh deck: a's grid, b's grid, the discard, then the draws.</summary>
    private sealed class StackedShuffler(params int[] top) : IShuffler
    {
        /// <summary>
        /// Only a list of cards with the standard deck size is reordered; any other call leaves its
        /// list as it is.
        /// </summary>
        public void Shuffle<T>(IList<T> items)
        {
            if (items is not List<Card> cards || cards.Count != Deck.StandardSize)
                return;
            for (var i = 0; i < top.Length; i++)
            {
                // The first card at or after position i with the wanted value is swapped into i,
                // so earlier picks stay put; for top starting 7, 1 the first 7 moves to 0, then
                // the first 1 from index 1 on moves to 1. FindIndex gives -1 when no such card
                // remains, and indexing with it throws.
                var at = cards.FindIndex(i, card => card.Value == top[i]);
                (cards[i], cards[at]) = (cards[at], cards[i]);
            }
        }
    }

    /// <summary>
    /// A's 7s at slots 0 and 4 share column 0 with slot 8, so a third 7 there clears the column; B
    /// holds only 1s, 2s and 3s.
    /// </summary>
    private static readonly int[] A = [7, 1, 2, 3, 7, 4, 5, 6, 8, 9, 10, 11];
    private static readonly int[] B = [1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3];

    /// <summary>
    /// Seats a and b unless other ids are given, each named by its upper-cased id, and asserts
    /// every seat succeeds.
    /// </summary>
    private static FlipTwelveGame Seated(IShuffler shuffler, int targetScore = 100, params string[] ids)
    {
        var game = FlipTwelveGame.Create(new GameSettings { TargetScore = targetScore }, shuffler);
        foreach (var id in ids.Length > 0 ? ids : ["a", "b"])
            Assert.True(game.AddPlayer(id, id.ToUpperInvariant()).Success);
        return game;
    }

    /// <summary>
    /// The first id seated is the host, so a starts the game.
    /// </summary>
    private static FlipTwelveGame Started(IShuffler shuffler, int targetScore = 100, params string[] ids)
    {
        var game = Seated(shuffler, targetScore, ids);
        Assert.True(game.StartGame("a").Success);
        return game;
    }

    private static void RevealStart(FlipTwelveGame game, string id, int first, int second)
    {
        Assert.True(game.RevealInitialCard(id, first).Success);
        Assert.True(game.RevealInitialCard(id, second).Success);
    }

    [Fact]
    public void Only_the_host_starts_with_enough_players_and_only_once()
    {
        // With a alone at the table, starting fails for too few players.
        var game = Seated(new RandomShuffler(1), ids: ["a"]);
        Assert.Equal(RuleViolation.TooFewPlayers, game.StartGame("a").Error);
        game.AddPlayer("b", "B");
        Assert.Equal(RuleViolation.PlayerAlreadyJoined, game.AddPlayer("b", "B").Error);
        Assert.Equal(RuleViolation.NotTheHost, game.StartGame("b").Error);
        Assert.Equal(RuleViolation.UnknownPlayer, game.StartGame("x").Error);

        var started = game.StartGame("a");

        Assert.True(started.Success);
        Assert.IsType<GameStarted>(started.Events[0]);
        Assert.Equal(GamePhase.InitialReveal, game.Phase);
        Assert.Equal(RuleViolation.GameAlreadyStarted, game.StartGame("a").Error);
        Assert.Equal(RuleViolation.WrongPhase, game.AddPlayer("c", "C").Error);
        Assert.Equal(RuleViolation.WrongPhase, game.DrawFromPile("a").Error);
    }

    [Fact]
    public void A_full_table_refuses_another_player()
    {
        var game = Seated(new RandomShuffler(1), ids: ["a", "b", "c", "d"]);

        Assert.Equal(RuleViolation.GameFull, game.AddPlayer("e", "E").Error);
    }

    [Fact]
    public void Each_player_reveals_exactly_two_starting_cards()
    {
        // a is dealt A and b is dealt B, so a's slot 0 shows 7 once revealed.
        var game = Started(new StackedShuffler([.. A, .. B]));
        Assert.True(game.RevealInitialCard("a", 0).Success);

        Assert.Equal(RuleViolation.SlotAlreadyFaceUp, game.RevealInitialCard("a", 0).Error);
        Assert.Equal(RuleViolation.InvalidGridIndex, game.RevealInitialCard("a", 12).Error);
        Assert.True(game.RevealInitialCard("a", 1).Success);
        Assert.Equal(RuleViolation.InitialRevealAlreadyDone, game.RevealInitialCard("a", 2).Error);
        Assert.Equal(GamePhase.InitialReveal, game.Phase);
        Assert.Equal(7, game.ViewFor("b").Players[0].Grid[0].Value);
        // Other players see a revealed value, and null for a slot still face down.
        Assert.Null(game.ViewFor("b").Players[0].Grid[2].Value);
    }

    [Theory]
    [InlineData(new[] { 1, 1 }, new[] { 3, 3 }, "b")] // higher sum
    [InlineData(new[] { 3, 3 }, new[] { 2, 4 }, "b")] // equal sum, higher single card
    [InlineData(new[] { 2, 4 }, new[] { 4, 2 }, "a")] // all equal: lower seat
    public void The_starting_player_has_the_highest_sum_then_card_then_lowest_seat(int[] a, int[] b, string starter)
    {
        // a's two chosen values plus the ten of A[2..] fill a's twelve slots, so b[0] and b[1]
        // land on b's slots 0 and 1, the ones both players reveal.
        var game = Started(new StackedShuffler([a[0], a[1], .. A[2..], b[0], b[1]]));
        RevealStart(game, "a", 0, 1);
        RevealStart(game, "b", 0, 1);

        Assert.Equal(GamePhase.TurnDraw, game.Phase);
        Assert.Equal(starter, game.CurrentPlayerId);
    }

    /// <summary>Plays a round: a clears column 0, then reveals everything; b keeps swapping its slot 0.</summary>
    private static (FlipTwelveGame Game, List<GameEvent> Events) PlayRound(int targetScore)
    {
        // The stack deals A to a and B to b, then puts 12 on the discard pile and 7 on top of the
        // draw pile.
        var game = Started(new StackedShuffler([.. A, .. B, 12, 7]), targetScore);
        // a shows 7 and 7 for a sum of 14 against b's 1 and 1, so a starts.
        RevealStart(game, "a", 0, 4);
        RevealStart(game, "b", 0, 1);
        Assert.Equal("a", game.CurrentPlayerId);

        // The drawn 7 on slot 8 completes column 0 (7, 7, 7).
        Assert.Equal(RuleViolation.NotYourTurn, game.DrawFromPile("b").Error);
        Assert.Equal(7, Assert.IsType<CardDrawnFromPile>(game.DrawFromPile("a").Events[^1]).Value);
        Assert.Equal(7, game.ViewFor("a").MyDrawnCardValue);
        Assert.Null(game.ViewFor("b").MyDrawnCardValue);
        var placed = game.PlaceDrawnCard("a", 8);
        Assert.Contains(new CardSwapped("a", 8, 7, 8, true), placed.Events);
        Assert.Contains(new ColumnCleared("a", 0, 7), placed.Events);
        Assert.All(new[] { 0, 4, 8 }, i => Assert.Equal(SlotState.Cleared, game.ViewFor("a").Players[0].Grid[i].State));

        // A card taken from the discard pile must be placed.
        Assert.Equal(7, Assert.IsType<CardTakenFromDiscard>(game.TakeFromDiscard("b").Events[0]).Value);
        Assert.True(game.ViewFor("b").MyDrawnCardCameFromDiscardPile);
        Assert.Equal(RuleViolation.CannotDiscardCardTakenFromDiscardPile, game.DiscardDrawnAndReveal("b", 2).Error);
        Assert.True(game.PlaceDrawnCard("b", 2).Success);
        // The cleared 7s went onto the discard pile, which is why b took a 7; the 1 b swapped out
        // of slot 2 is now on top.
        Assert.Equal(1, game.ViewFor("a").TopDiscardValue);

        // The drawn card stays in hand through both refusals and is used for slot 1 in the loop.
        game.DrawFromPile("a");
        Assert.Equal(RuleViolation.SlotCleared, game.PlaceDrawnCard("a", 0).Error);
        Assert.Equal(RuleViolation.SlotCleared, game.DiscardDrawnAndReveal("a", 4).Error);
        var events = new List<GameEvent>();
        // These are a's nine slots still face down, revealed one by one; b answers each turn by
        // swapping into slot 0. a's last reveal triggers the final turn, and b's turn in the same
        // branch ends the round.
        foreach (var slot in new[] { 1, 2, 3, 5, 6, 7, 9, 10, 11 })
        {
            if (slot != 1)
                game.DrawFromPile("a");
            events.AddRange(game.DiscardDrawnAndReveal("a", slot).Events);
            if (game.CurrentPlayerId == "b")
            {
                game.DrawFromPile("b");
                events.AddRange(game.PlaceDrawnCard("b", 0).Events);
            }
        }
        return (game, events);
    }

    [Theory]
    [InlineData(200)]
    [InlineData(100)]
    public void Revealing_everything_gives_one_last_turn_then_scores_the_round(int targetScore)
    {
        var (game, events) = PlayRound(targetScore);

        // a (1+2+3+4+5+6+9+10+11 = 51) is not below b, so a's points are doubled.
        Assert.Equal(new FinalTurnTriggered("a"), events.OfType<FinalTurnTriggered>().Single());
        var ended = events.OfType<RoundEnded>().Single();
        Assert.Equal("a", ended.PenalizedPlayerId);
        Assert.Equal(102, ended.Scores.Single(score => score.PlayerId == "a").TotalScore);
        Assert.True(ended.Scores.Single(score => score.PlayerId == "b").RoundPoints < 51);
        Assert.All(game.ViewFor("a").Players[1].Grid, slot => Assert.NotEqual(SlotState.FaceDown, slot.State));
        // At target 200 a's total of 102 stays below it and a second round begins; at target 100
        // the 102 ends the game, and b wins with the lower total.
        if (targetScore > 102)
        {
            Assert.Equal(GamePhase.RoundEnded, game.Phase);
            Assert.True(game.StartNextRound().Success);
            Assert.Equal((GamePhase.InitialReveal, 2), (game.Phase, game.RoundNumber));
            // Totals carry over into the next round.
            Assert.Equal(102, game.ViewFor("a").Players[0].TotalScore);
        }
        else
        {
            Assert.Equal(GamePhase.GameEnded, game.Phase);
            Assert.Equal(["b"], events.OfType<GameEnded>().Single().WinnerIds);
            Assert.Equal(RuleViolation.WrongPhase, game.StartNextRound().Error);
        }
    }

    [Fact]
    public void A_trigger_below_everyone_else_keeps_its_points()
    {
        // The grids are swapped: a gets B's low cards and b gets A, so a ends the round below b.
        var game = Started(new StackedShuffler([.. B, .. A]), 500);
        RevealStart(game, "a", 0, 1);
        // b shows 7 and 7 against a's 1 and 1, so b starts.
        RevealStart(game, "b", 0, 4);
        var events = new List<GameEvent>();
        // a reveals a face-down slot each turn by discarding its draw, while b keeps swapping into
        // slot 0, so only a can end up with every card face up.
        while (game.Phase != GamePhase.RoundEnded)
        {
            var id = game.CurrentPlayerId!;
            game.DrawFromPile(id);
            if (id == "a" && events.Count == 0)
                Assert.Equal(RuleViolation.SlotAlreadyFaceUp, game.DiscardDrawnAndReveal(id, 0).Error);
            var slot = game.ViewFor(id).Players[id == "a" ? 0 : 1].Grid.ToList().FindIndex(s => s.State == SlotState.FaceDown);
            events.AddRange(id == "a" ? game.DiscardDrawnAndReveal(id, slot).Events : game.PlaceDrawnCard(id, 0).Events);
        }

        var ended = events.OfType<RoundEnded>().Single();
        Assert.Equal(("a", null), (ended.FinalTurnTriggeredBy, ended.PenalizedPlayerId));
        // a's grid is still B, 4 × 1 + 4 × 2 + 4 × 3 = 24, and no column matches, so nothing is
        // cleared or doubled.
        Assert.Equal(24, ended.Scores.Single(score => score.PlayerId == "a").RoundPoints);
    }

    [Fact]
    public void Leaving_in_the_lobby_frees_the_seat_and_passes_the_host()
    {
        var game = Seated(new RandomShuffler(3), ids: ["a", "b", "c"]);

        // In the lobby the leaver is removed outright, so b moves to seat 0 and becomes host, and
        // a second leave finds no such player.
        Assert.Equal(new PlayerLeft("a"), game.AbandonPlayer("a").Events.Single());
        Assert.True(game.ViewFor("b").Players[0] is { Id: "b", IsHost: true });
        Assert.Equal(RuleViolation.UnknownPlayer, game.AbandonPlayer("a").Error);
        Assert.True(game.StartGame("b").Success);
    }

    [Fact]
    public void Leaving_a_round_passes_the_turn_and_too_few_players_end_the_game()
    {
        var game = Started(new RandomShuffler(5), ids: ["a", "b", "c"]);
        foreach (var id in new[] { "a", "b", "c" })
            RevealStart(game, id, 0, 1);
        var leaver = game.CurrentPlayerId!;
        // The leaver holds a drawn card, which leaving discards before the turn passes on.
        game.DrawFromPile(leaver);

        var left = game.AbandonPlayer(leaver);

        Assert.IsType<CardDiscarded>(left.Events[0]);
        Assert.IsType<PlayerAbandoned>(left.Events[1]);
        var next = Assert.IsType<TurnEnded>(left.Events[2]).NextPlayerId;
        Assert.NotEqual(leaver, next);
        // Mid-round the leaver keeps a seat marked HasLeft, so a second leave is refused as
        // already left.
        Assert.True(game.ViewFor(next).Players.Single(p => p.Id == leaver).HasLeft);
        Assert.Equal(RuleViolation.PlayerAlreadyLeft, game.AbandonPlayer(leaver).Error);

        // With one of three gone, a second leaver leaves a single player, too few to go on, so the
        // game ends.
        var ended = game.AbandonPlayer(next);
        var gameEnded = Assert.IsType<GameEnded>(ended.Events[^1]);
        Assert.Equal(GamePhase.GameEnded, game.Phase);
        Assert.Single(gameEnded.WinnerIds);
    }

    [Fact]
    public void The_final_round_trigger_leaving_ends_the_round_without_scoring_them()
    {
        var game = Started(new RandomShuffler(5), ids: ["a", "b", "c"]);
        foreach (var id in new[] { "a", "b", "c" })
            RevealStart(game, id, 0, 1);
        string? trigger = null;
        // Each player discards a draw and reveals its first face-down slot until some reveal
        // triggers the final turn.
        while (trigger is null)
        {
            var id = game.CurrentPlayerId!;
            game.DrawFromPile(id);
            var slot = game.ViewFor(id).Players.Single(p => p.Id == id).Grid.ToList().FindIndex(s => s.State == SlotState.FaceDown);
            trigger = game.DiscardDrawnAndReveal(id, slot).Events.OfType<FinalTurnTriggered>().SingleOrDefault()?.PlayerId;
        }

        // The trigger leaves during the others' final turns: the round ends at once, only the two
        // others are scored and nobody is penalized.
        var ended = game.AbandonPlayer(trigger).Events.OfType<RoundEnded>().Single();

        Assert.Equal((trigger, null), (ended.FinalTurnTriggeredBy, ended.PenalizedPlayerId));
        Assert.Equal(2, ended.Scores.Count(score => score.PlayerId != trigger));
        Assert.Equal(GamePhase.RoundEnded, game.Phase);
    }

    [Fact]
    public void An_empty_draw_pile_is_refilled_from_the_discards_below_the_top()
    {
        var game = Started(new RandomShuffler(7));
        RevealStart(game, "a", 0, 1);
        RevealStart(game, "b", 0, 1);
        // Each turn puts the drawn card on slot 0 and sends the old card to the discard pile, so
        // the draw pile shrinks by one per turn; 200 turns only bounds the loop.
        for (var turn = 0; turn < 200; turn++)
        {
            var id = game.CurrentPlayerId!;
            var discards = game.ViewFor(id).DiscardPileCount;
            var drawn = game.DrawFromPile(id);
            // With d discards before drawing, all but the top one are shuffled into a new draw
            // pile of d - 1, the draw leaves d - 2, and the discard pile keeps just its top; for d
            // = 20 that is 19, then 18 and 1.
            if (drawn.Events[0] is DrawPileRefilled refilled)
            {
                Assert.Equal(discards - 1, refilled.DrawPileCount);
                Assert.Equal((1, discards - 2), (game.ViewFor(id).DiscardPileCount, game.ViewFor(id).DrawPileCount));
                return;
            }
            game.PlaceDrawnCard(id, 0);
        }
        Assert.Fail("the draw pile never ran out");
    }

    /// <summary>
    /// Each row breaks one rule: a minimum of 1, a maximum of 5, a minimum above the maximum, or a
    /// target of 0.
    /// </summary>
    [Theory]
    [InlineData(1, 4, 100)]
    [InlineData(2, 5, 100)]
    [InlineData(4, 3, 100)]
    [InlineData(2, 4, 0)]
    public void Invalid_settings_are_refused(int min, int max, int target)
    {
        var settings = new GameSettings { MinPlayers = min, MaxPlayers = max, TargetScore = target };

        Assert.Throws<ArgumentOutOfRangeException>(() => FlipTwelveGame.Create(settings, new RandomShuffler()));
    }
}
