using FlipTwelve.Engine.Cards;
using FlipTwelve.Engine.Events;
using FlipTwelve.Engine.State;
using FlipTwelve.Engine.Views;

namespace FlipTwelve.Engine;

/// <summary>
/// Die Spielregeln als reine Zustandsmaschine. Jede verändernde Aktion prüft
/// zuerst, ob sie in der gegenwärtigen Phase überhaupt zulässig ist; alles,
/// was danach steht, kann nicht mehr scheitern. Eine abgelehnte Aktion lässt
/// den Spielzustand unverändert.
///
/// Zufall fließt ausschließlich über den injizierten <see cref="IShuffler"/>,
/// die Rangfolge für den Startspieler ist eindeutig. Jeder Lauf ist somit
/// deterministisch reproduzierbar.
/// </summary>
public sealed class FlipTwelveGame
{
    private const int InitialRevealCount = 2;

    private readonly GameSettings _settings;
    private readonly IShuffler _shuffler;
    private readonly List<PlayerState> _players = [];
    private readonly List<Card> _drawPile = [];
    private readonly List<Card> _discardPile = [];

    private Card? _cardInHand;
    private bool _handCameFromDiscardPile;

    /// <summary>Seat of the player whose turn it is; only meaningful in a turn phase.</summary>
    private int _currentPlayerIndex;

    /// <summary>Id of the player who triggered the final round, once they have completed their grid.</summary>
    private string? _finalTurnTriggeredBy;

    private FlipTwelveGame(GameSettings settings, IShuffler shuffler)
    {
        _settings = settings;
        _shuffler = shuffler;
    }

    /// <summary>
    /// Eröffnet eine Lobby. Noch findet keine <see cref="Events.RoundStarted"/>-Meldung
    /// statt; dafür sorgt erst <see cref="StartGame"/>.
    /// </summary>
    public static FlipTwelveGame Create(GameSettings settings, IShuffler shuffler)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(shuffler);

        settings.Validate();

        return new FlipTwelveGame(settings, shuffler);
    }

    public GamePhase Phase { get; private set; } = GamePhase.WaitingForPlayers;

    public int RoundNumber { get; private set; }

    /// <summary>
    /// Id of the player expected to act. <see langword="null"/> außerhalb der
    /// Zugphasen.
    /// </summary>
    public string? CurrentPlayerId => IsTurnPhase ? _players[_currentPlayerIndex].Id : null;

    private bool IsTurnPhase => Phase is GamePhase.TurnDraw or GamePhase.TurnPlace;

    /// <summary>
    /// Die Sicht auf den Spielstand aus der Perspektive eines Spielers. Die
    /// gezogene Karte wird nur dann preisgegeben, wenn der Spieler am Zug ist.
    /// </summary>
    public GameView ViewFor(string playerId)
    {
        // The held card is shown only to the current player, and only while a card is actually
        // held.
        var isActor = _cardInHand is not null && CurrentPlayerId == playerId;

        return new GameView(
            GameId: _settings.GameId,
            Phase: Phase,
            CurrentPlayerId: CurrentPlayerId,
            RoundNumber: RoundNumber,
            DrawPileCount: _drawPile.Count,
            DiscardPileCount: _discardPile.Count,
            TopDiscardValue: _discardPile.Count > 0 ? _discardPile[^1].Value : null,
            MyDrawnCardValue: isActor ? _cardInHand!.Value.Value : null,
            MyDrawnCardCameFromDiscardPile: isActor && _handCameFromDiscardPile,
            Players: _players.Select(ToPlayerView).ToList());
    }

    public ActionResult AddPlayer(string playerId, string name)
    {
        if (Phase != GamePhase.WaitingForPlayers)
            return ActionResult.Rejected(RuleViolation.WrongPhase);
        if (FindPlayer(playerId) is not null)
            return ActionResult.Rejected(RuleViolation.PlayerAlreadyJoined);
        if (_players.Count >= _settings.MaxPlayers)
            return ActionResult.Rejected(RuleViolation.GameFull);

        _players.Add(new PlayerState(playerId, name));

        return ActionResult.Ok(new PlayerJoined(playerId, name));
    }

    public ActionResult RemovePlayer(string playerId)
    {
        if (Phase != GamePhase.WaitingForPlayers)
            return ActionResult.Rejected(RuleViolation.WrongPhase);

        var player = FindPlayer(playerId);
        if (player is null)
            return ActionResult.Rejected(RuleViolation.UnknownPlayer);

        _players.Remove(player);

        return ActionResult.Ok(new PlayerLeft(playerId));
    }

    /// <summary>
    /// Beginnt die Partie. Ohne eine passende Mitspielerzahl bleibt der Zustand
    /// unverändert. Nur der als erster Beigetretene kann das Spiel beginnen.
    /// </summary>
    public ActionResult StartGame(string requestingPlayerId)
    {
        if (Phase != GamePhase.WaitingForPlayers)
            return ActionResult.Rejected(RuleViolation.GameAlreadyStarted);
        if (FindPlayer(requestingPlayerId) is null)
            return ActionResult.Rejected(RuleViolation.UnknownPlayer);
        if (_players.Count < _settings.MinPlayers)
            return ActionResult.Rejected(RuleViolation.TooFewPlayers);
        // The host is whoever sits at seat 0. Removing that player before the start moves the next
        // joiner into that seat.
        if (_players[0].Id != requestingPlayerId)
            return ActionResult.Rejected(RuleViolation.NotTheHost);

        var events = new List<GameEvent>
        {
            new GameStarted(_settings.GameId, [.. _players.Select(p => p.Id)]),
        };
        events.AddRange(BeginRound());

        return ActionResult.Ok(events);
    }

    /// <summary>
    /// Deckt eine verdeckte Karte des frisch ausgeteilten Rasters auf.
    /// Wer bereits zwei Startkarten offengelegt hat, darf keine weitere aufdecken.
    /// Haben alle aktiven Spieler ihre Startkarten offengelegt, wird der
    /// Startspieler ermittelt.
    /// </summary>
    public ActionResult RevealInitialCard(string playerId, int gridIndex)
    {
        if (Phase != GamePhase.InitialReveal)
            return ActionResult.Rejected(RuleViolation.WrongPhase);

        var player = FindPlayer(playerId);
        if (player is null)
            return ActionResult.Rejected(RuleViolation.UnknownPlayer);

        if (!Grid.IsValidIndex(gridIndex))
            return ActionResult.Rejected(RuleViolation.InvalidGridIndex);
        // Each player may reveal at most two cards here. Another player's reveals never block this
        // one.
        if (RevealedCount(player) >= InitialRevealCount)
            return ActionResult.Rejected(RuleViolation.InitialRevealAlreadyDone);
        if (!player.Slots[gridIndex].IsFaceDown)
            return ActionResult.Rejected(RuleViolation.SlotAlreadyFaceUp);

        player.Slots[gridIndex] = player.Slots[gridIndex].Revealed();

        var events = new List<GameEvent>
        {
            new InitialCardRevealed(playerId, gridIndex, player.Slots[gridIndex].Points),
        };

        // The starting player is chosen only once the last active player has revealed their two
        // cards.
        if (EveryoneHasRevealedTheirStartingCards())
            events.Add(DetermineStartingPlayer());

        return ActionResult.Ok(events);
    }

    /// <summary>
    /// Zieht eine Karte aus dem Nachziehstapel. Ein leerer Stapel wird aus
    /// dem Ablagestapel nachgezogen; seine oberste Karte bleibt liegen.
    /// </summary>
    public ActionResult DrawFromPile(string playerId)
    {
        var preconditionError = RequireTurn(playerId, GamePhase.TurnDraw);
        if (preconditionError is not null)
            return preconditionError;

        var events = new List<GameEvent>();

        // An empty draw pile is refilled before taking, so a draw never fails while at least two
        // discards exist.
        if (_drawPile.Count == 0)
            events.Add(RefillDrawPile());

        var card = TakeFromDrawPile();
        _cardInHand = card;
        _handCameFromDiscardPile = false;
        Phase = GamePhase.TurnPlace;

        events.Add(new CardDrawnFromPile(playerId, card.Value, _drawPile.Count));

        return ActionResult.Ok(events);
    }

    /// <summary>Nimmt die oberste Karte des Ablagestapels statt einer frischen Karte.</summary>
    public ActionResult TakeFromDiscard(string playerId)
    {
        var preconditionError = RequireTurn(playerId, GamePhase.TurnDraw);
        if (preconditionError is not null)
            return preconditionError;

        // BeginRound always lays one discard and every turn adds one back, so the pile is not
        // empty in the draw phase.
        if (_discardPile.Count == 0)
            // Kann nach der Regel nicht eintreten: der Ablagestapel fasst
            // mindestens eine Karte, sobald ein Zug spielt.
            throw new InvalidOperationException(
                "Invariante verletzt: Ablagestapel in der Ziehphase leer.");

        var card = _discardPile[^1];
        _discardPile.RemoveAt(_discardPile.Count - 1);
        _cardInHand = card;
        _handCameFromDiscardPile = true;
        Phase = GamePhase.TurnPlace;

        return ActionResult.Ok(new CardTakenFromDiscard(playerId, card.Value));
    }

    /// <summary>
    /// Tauscht die in der Hand gehaltene Karte gegen die Karte am gewählten
    /// Rasterfeld. Eine zuvor verdeckte Karte wird dabei zugleich ausgelegt.
    /// </summary>
    public ActionResult PlaceDrawnCard(string playerId, int gridIndex)
    {
        var preconditionError = RequireTurn(playerId, GamePhase.TurnPlace);
        if (preconditionError is not null)
            return preconditionError;

        if (!Grid.IsValidIndex(gridIndex))
            return ActionResult.Rejected(RuleViolation.InvalidGridIndex);

        var player = _players[_currentPlayerIndex];
        var committedSlot = player.Slots[gridIndex];
        // Cleared slots hold no card, so they cannot be swapped into; the Card! on the next lines
        // relies on this check.
        if (committedSlot.IsCleared)
            return ActionResult.Rejected(RuleViolation.SlotCleared);

        var drawn = _cardInHand!.Value;
        var displaced = committedSlot.Card!.Value;
        var wasFaceDown = committedSlot.IsFaceDown;

        // The drawn card always lands face up, whether the slot was face up or face down.
        player.Slots[gridIndex] = GridSlot.FaceUp(drawn);
        _discardPile.Add(displaced);
        ClearHand();

        var events = new List<GameEvent>
        {
            new CardSwapped(playerId, gridIndex, drawn.Value, displaced.Value, wasFaceDown),
            new CardDiscarded(playerId, displaced.Value),
        };
        events.AddRange(CompleteTurn(player));

        return ActionResult.Ok(events);
    }

    /// <summary>
    /// Legt die gezogene Karte ab und deckt stattdessen das gewählte, noch
    /// verdeckte Rasterfeld auf.
    /// </summary>
    public ActionResult DiscardDrawnAndReveal(string playerId, int gridIndex)
    {
        var preconditionError = RequireTurn(playerId, GamePhase.TurnPlace);
        if (preconditionError is not null)
            return preconditionError;

        // Karten vom Ablagestapel müssen stets eingesetzt werden.
        if (_handCameFromDiscardPile)
            return ActionResult.Rejected(
                RuleViolation.CannotDiscardCardTakenFromDiscardPile);

        if (!Grid.IsValidIndex(gridIndex))
            return ActionResult.Rejected(RuleViolation.InvalidGridIndex);

        var player = _players[_currentPlayerIndex];
        var slot = player.Slots[gridIndex];
        if (slot.IsCleared)
            return ActionResult.Rejected(RuleViolation.SlotCleared);
        if (!slot.IsFaceDown)
            return ActionResult.Rejected(RuleViolation.SlotAlreadyFaceUp);

        var drawn = _cardInHand!.Value;

        // The drawn card goes on the discard pile before the reveal, so it is the new top discard
        // for the next player.
        _discardPile.Add(drawn);
        player.Slots[gridIndex] = slot.Revealed();
        ClearHand();

        var events = new List<GameEvent>
        {
            new CardDiscarded(playerId, drawn.Value),
            new CardRevealed(playerId, gridIndex, player.Slots[gridIndex].Points),
        };
        events.AddRange(CompleteTurn(player));

        return ActionResult.Ok(events);
    }

    /// <summary>Startet nach dem Ende einer nicht schlussentscheidenden Runde die nächste.</summary>
    public ActionResult StartNextRound()
    {
        if (Phase != GamePhase.RoundEnded)
            return ActionResult.Rejected(RuleViolation.WrongPhase);

        return ActionResult.Ok(BeginRound());
    }

    /// <summary>
    /// Nimmt einen Spieler aus der Partie, ohne dass noch gezogen oder umgedeckt
    /// werden kann. Vor dem Spielstart rückt die nächste freie Position nach
    /// (verlässt die Partie damit ihren Gründer, wird der Nachfolger zum
    /// Gründer). Während der Runde bleiben alle Entscheidungen erhalten, die
    /// anderen spielen bis zur letzten Karte weiter, das Restgrid zählt nicht.
    /// </summary>
    public ActionResult AbandonPlayer(string playerId)
    {
        var player = FindPlayer(playerId);
        if (player is null)
            return ActionResult.Rejected(RuleViolation.UnknownPlayer);
        if (player.HasLeft)
            return ActionResult.Rejected(RuleViolation.PlayerAlreadyLeft);

        if (Phase == GamePhase.WaitingForPlayers)
            return RemovePlayer(playerId);
        if (Phase == GamePhase.GameEnded)
            return ActionResult.Rejected(RuleViolation.WrongPhase);

        var events = new List<GameEvent>();

        var hadTurn = CurrentPlayerId == playerId;
        // A card held by the leaver goes back to the discard pile before their grid is emptied, so
        // no card leaves circulation.
        if (hadTurn && _cardInHand is { } drawn)
        {
            _discardPile.Add(drawn);
            events.Add(new CardDiscarded(playerId, drawn.Value));
            ClearHand();
        }

        // Cleared slots hold no card; only occupied slots are returned to the discard pile.
        for (var i = 0; i < Grid.Size; i++)
        {
            if (player.Slots[i].Card is { } card)
                _discardPile.Add(card);
            player.Slots[i] = GridSlot.Cleared;
        }

        player.HasLeft = true;
        events.Add(new PlayerAbandoned(playerId));

        // This check comes before the final-round checks so a game that can no longer continue
        // ends without a scoring EndRound.
        if (ActivePlayers.Count < _settings.MinPlayers)
        {
            events.Add(EndGameForLackOfPlayers());
            return ActionResult.Ok(events);
        }

        // If the leaver had triggered the final round, play would never return to them to end it,
        // so the round is closed now, after their grid has been cleared to the discard pile.
        // EndRound only scores active players, so the leaver's grid does not count.
        if (_finalTurnTriggeredBy == playerId)
        {
            events.AddRange(EndRound());
            return ActionResult.Ok(events);
        }

        if (hadTurn)
        {
            // Wer die finale Runde ausgelöst hat, bekommt keinen weiteren Zug.
            var nextSeat = NextActiveSeat(_currentPlayerIndex);
            if (_players[nextSeat].Id == _finalTurnTriggeredBy)
                events.AddRange(EndRound());
            else
                events.AddRange(PassTurnTo(nextSeat));
        }
        else if (Phase == GamePhase.InitialReveal && EveryoneHasRevealedTheirStartingCards())
            events.Add(DetermineStartingPlayer());

        return ActionResult.Ok(events);
    }

    /// <summary>
    /// Nach jedem abgeschlossenen Zug: einfarbige Spalten räumen, prüfen, ob
    /// der Spieler die finale Runde auslöst, und an den nächsten Spieler
    /// übergeben.
    /// </summary>
    private List<GameEvent> CompleteTurn(PlayerState player)
    {
        // Columns are cleared before the trigger check, so HasRevealedAll sees the grid after
        // clearing.
        var events = ClearCompletedColumns(player);

        // Only the first player to reveal everything triggers the final round; later completions
        // do not move the trigger.
        if (_finalTurnTriggeredBy is null && player.HasRevealedAll)
        {
            _finalTurnTriggeredBy = player.Id;
            events.Add(new FinalTurnTriggered(player.Id));
        }

        // Wer die finale Runde ausgelöst hat, bekommt keinen weiteren Zug.
        var nextSeat = NextActiveSeat(_currentPlayerIndex);
        // The round ends just before the trigger would act again, so every other active player
        // gets exactly one more turn after the trigger. This also holds when the trigger is the
        // only remaining seat, because NextActiveSeat then returns their own seat.
        if (_players[nextSeat].Id == _finalTurnTriggeredBy)
        {
            events.AddRange(EndRound());
            return events;
        }

        events.AddRange(PassTurnTo(nextSeat));
        return events;
    }

    private List<GameEvent> PassTurnTo(int seat)
    {
        _currentPlayerIndex = seat;
        Phase = GamePhase.TurnDraw;

        return [new TurnEnded(_players[seat].Id)];
    }

    /// <summary>
    /// Nächste noch aktive Position, im Zweifel die gegebene selbst: verlässt
    /// der letzte verbleibende Spieler die Partie, gehört ihm weiterhin die
    /// Runde bis zur <see cref="EndGameForLackOfPlayers">Beendigung ohne
    /// Wertung</see>.
    /// </summary>
    private int NextActiveSeat(int fromSeat)
    {
        for (var step = 1; step <= _players.Count; step++)
        {
            // Starting at step 1 skips fromSeat itself; fromSeat is only returned when every other
            // seat has left.
            var seat = (fromSeat + step) % _players.Count;
            if (!_players[seat].HasLeft)
                return seat;
        }

        return fromSeat;
    }

    /// <summary>
    /// Endet die Partie ohne Wertung, sobald weniger als die nötige Mindestzahl
    /// an Spielern übrig bleibt. Punkte gibt es nach dieser Regel nicht.
    /// </summary>
    private GameEvent EndGameForLackOfPlayers()
    {
        Phase = GamePhase.GameEnded;
        ClearHand();

        // With no scoring round, every remaining active player is listed as a winner, and the
        // standings repeat the last recorded round points.
        var winners = ActivePlayers.Select(player => player.Id).ToList();
        var standings = ActivePlayers
            .Select(player => new RoundScore(
                player.Id,
                player.LastRoundPoints,
                player.TotalScore))
            .ToList();

        return new GameEnded(winners, standings);
    }

    private List<GameEvent> EndRound()
    {
        var events = new List<GameEvent>();
        var activePlayers = ActivePlayers;

        // Alle verdeckten Rasterfelder werden für die Abrechnung offengelegt.
        foreach (var player in activePlayers)
        {
            for (var i = 0; i < Grid.Size; i++)
            {
                if (!player.Slots[i].IsFaceDown)
                    continue;

                player.Slots[i] = player.Slots[i].Revealed();
                events.Add(new CardRevealed(player.Id, i, player.Slots[i].Points));
            }
        }

        // Einfarbige Spalten gelten für die Wertung bereits als geräumt.
        foreach (var player in activePlayers)
            events.AddRange(ClearCompletedColumns(player));

        // Points are taken after the reveal and column clearing above, so cards cleared at round
        // end do not score.
        var points = activePlayers.ToDictionary(player => player.Id, player => player.TotalPoints);
        // The penalty is applied to the round points before they are added to the totals, so the
        // doubled value is what reaches TotalScore.
        var penalizedTrigger = ApplyTriggerPenalty(points);

        var scores = new List<RoundScore>();
        foreach (var player in activePlayers)
        {
            player.LastRoundPoints = points[player.Id];
            player.TotalScore += points[player.Id];
            scores.Add(new RoundScore(player.Id, player.LastRoundPoints, player.TotalScore));
        }

        events.Add(new RoundEnded(RoundNumber, scores, _finalTurnTriggeredBy, penalizedTrigger));

        // Reaching the target ends the game, and the lowest total wins; ties produce several
        // winners.
        if (activePlayers.Exists(player => player.TotalScore >= _settings.TargetScore))
        {
            var best = activePlayers.Min(player => player.TotalScore);
            var winners = activePlayers
                .Where(player => player.TotalScore == best)
                .Select(player => player.Id)
                .ToList();

            Phase = GamePhase.GameEnded;
            events.Add(new GameEnded(winners, scores));
        }
        else
        {
            Phase = GamePhase.RoundEnded;
        }

        // The trigger is reset for both a new round and the end of the game, so StartNextRound
        // begins without a pending final round.
        _finalTurnTriggeredBy = null;
        ClearHand();

        return events;
    }

    /// <summary>
    /// Verdoppelt die Rundenendsumme des Finale-Auslösers, wenn sie positiv ist
    /// und nicht streng unter der jedes Mitspielers liegt. Wer allein unter
    /// allen liegt, punktet ungeschmälert. Gibt die getroffene Person zurück.
    /// </summary>
    private string? ApplyTriggerPenalty(Dictionary<string, int> points)
    {
        var trigger = _finalTurnTriggeredBy;
        if (trigger is null)
            return null;
        // A trigger who has left the game is not scored, so there is nothing to double.
        if (!points.ContainsKey(trigger))
            return null;

        var triggerPoints = points[trigger];

        // A total of zero or less is never doubled, even if others scored lower.
        if (triggerPoints <= 0)
            return null;
        // The trigger is doubled when any other active player has the same or a lower total. For
        // example, trigger 10 against 12 and 15 keeps 10, but trigger 10 against 10 and 15 scores
        // 20. A sole opponent at exactly the trigger's total is enough to double it.
        if (!points.Any(entry => entry.Key != trigger && entry.Value <= triggerPoints))
            return null;

        points[trigger] = triggerPoints * 2;

        return trigger;
    }

    /// <summary>
    /// Schiebt alle Ablagestapel-Karten außer der obersten zurück in den leeren
    /// Nachziehstapel und mischt neu.
    /// </summary>
    private GameEvent RefillDrawPile()
    {
        // The top discard card stays in place, so at least one more card is needed to refill from.
        // With fewer, the draw would fail and the rules offer no other source.
        if (_discardPile.Count < 2)
            throw new InvalidOperationException(
                "Invariante verletzt: kein Nachschub fuer den Nachziehstapel.");

        var top = _discardPile[^1];
        // Everything below the top card is moved back. For example, with 5 discards, 4 are
        // reshuffled into the draw pile and 1 stays on the discard pile.
        var refill = _discardPile.GetRange(0, _discardPile.Count - 1);

        _discardPile.Clear();
        _discardPile.Add(top);

        _shuffler.Shuffle(refill);
        _drawPile.AddRange(refill);

        return new DrawPileRefilled(_drawPile.Count);
    }

    private List<GameEvent> ClearCompletedColumns(PlayerState player)
    {
        var events = new List<GameEvent>();

        for (var columnIndex = 0; columnIndex < Grid.Columns; columnIndex++)
        {
            var columnIndices = Grid.ColumnIndices(columnIndex);
            var columnSlots = columnIndices.Select(index => player.Slots[index]).ToArray();

            // Only face-up slots count: a face-down or already cleared slot in a column stops that
            // column from clearing.
            if (columnSlots.Any(slot => !slot.IsFaceUp))
                continue;
            // A column clears only when all its face-up cards have equal points.
            if (columnSlots.DistinctBy(slot => slot.Points).Count() != 1)
                continue;

            foreach (var index in columnIndices)
            {
                _discardPile.Add(player.Slots[index].Card!.Value);
                player.Slots[index] = GridSlot.Cleared;
            }

            events.Add(new ColumnCleared(player.Id, columnIndex, columnSlots[0].Points));
        }

        return events;
    }

    private Card TakeFromDrawPile()
    {
        var card = _drawPile[^1];
        _drawPile.RemoveAt(_drawPile.Count - 1);

        return card;
    }

    private void ClearHand()
    {
        _cardInHand = null;
        _handCameFromDiscardPile = false;
    }

    private ActionResult? RequireTurn(string playerId, GamePhase expectedPhase)
    {
        if (FindPlayer(playerId) is null)
            return ActionResult.Rejected(RuleViolation.UnknownPlayer);
        if (Phase != expectedPhase)
            return ActionResult.Rejected(RuleViolation.WrongPhase);
        if (CurrentPlayerId != playerId)
            return ActionResult.Rejected(RuleViolation.NotYourTurn);

        return null;
    }

    // --- Structural steps: these only run once a legal action completed. ---

    /// <summary>
    /// Neuer Durchgang: Standarddeck mischen, zwölf Karten pro Teilnehmer
    /// austeilen, eine Karte ablegen, den Rest als Nachziehstapel anlegen, zwei
    /// Rasterkarten je Teilnehmer offenlegen lassen.
    /// </summary>
    private List<GameEvent> BeginRound()
    {
        var deck = Deck.CreateStandard();
        _shuffler.Shuffle(deck);

        var cursor = 0;
        foreach (var player in _players)
        {
            // Each player's twelve cards come from consecutive ranges of the shuffled deck, in
            // seat order.
            player.Deal(deck.GetRange(cursor, Grid.Size));
            cursor += Grid.Size;
        }

        _discardPile.Clear();
        // One card starts the discard pile, so TakeFromDiscard always has a card on the first
        // turn.
        _discardPile.Add(deck[cursor]);
        cursor++;

        // Oberste Karte des Nachziehstapels ist seine letzte Karte.
        _drawPile.Clear();
        // The deck is built bottom-to-top here so that TakeFromDrawPile, which removes the last
        // element, deals deck[cursor] first; reversing the loop would change which cards are drawn
        // for a given shuffle.
        for (var i = deck.Count - 1; i >= cursor; i--)
            _drawPile.Add(deck[i]);

        _cardInHand = null;
        _handCameFromDiscardPile = false;
        RoundNumber++;
        Phase = GamePhase.InitialReveal;

        return
        [
            new RoundStarted(RoundNumber),
            new CardsDealt(Grid.Size, _drawPile.Count, _discardPile[^1].Value),
        ];
    }

    private bool EveryoneHasRevealedTheirStartingCards() =>
        ActivePlayers.TrueForAll(
            player => RevealedCount(player) >= InitialRevealCount);

    /// <summary>
    /// Wer am Ende der Startphase die höchste Summe offener Startkarten hat,
    /// macht den ersten Zug der Runde. Bei Gleichstand entscheidet als
    /// Zweites die höchste einzelne offene Startkarte und als Drittes der
    /// niedrigere Sitzplatz.
    /// </summary>
    private GameEvent DetermineStartingPlayer()
    {
        // Seat is taken from the position in _players before filtering, so it stays a valid index
        // into _players. DefaultIfEmpty keeps Max from throwing on a grid with no face-up cards.
        var starter = _players
            .Select((player, seat) => new
            {
                Seat = seat,
                player.HasLeft,
                Sum = player.RevealedPoints,
                Highest = player.Slots
                    .Where(slot => slot.IsFaceUp)
                    .Select(slot => slot.Points)
                    .DefaultIfEmpty(0)
                    .Max(),
            })
            .Where(candidate => !candidate.HasLeft)
            .OrderByDescending(candidate => candidate.Sum)
            .ThenByDescending(candidate => candidate.Highest)
            .ThenBy(candidate => candidate.Seat)
            .First();

        _currentPlayerIndex = starter.Seat;
        Phase = GamePhase.TurnDraw;

        return new StartingPlayerDetermined(_players[starter.Seat].Id, starter.Sum);
    }

    private static int RevealedCount(PlayerState player) =>
        player.Slots.Count(slot => slot.IsFaceUp);

    /// <summary>Teilnehmer, die die Partie nicht verlassen haben.</summary>
    private List<PlayerState> ActivePlayers => _players.FindAll(player => !player.HasLeft);

    private PlayerState? FindPlayer(string playerId) =>
        _players.Find(p => p.Id == playerId);

    /// <summary>
    /// IsHost is derived from seat 0, matching the StartGame rule. Face-down slots expose no
    /// points.
    /// </summary>
    private PlayerView ToPlayerView(PlayerState player, int seat) => new(
        Id: player.Id,
        Name: player.Name,
        TotalScore: player.TotalScore,
        IsHost: seat == 0,
        HasRevealedAll: player.HasRevealedAll,
        HasLeft: player.HasLeft,
        Grid: player.Slots
            .Select(slot => new SlotView(slot.IsFaceUp ? slot.Points : null, slot.State))
            .ToList());
}
