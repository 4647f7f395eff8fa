/*
 * Keeps the game table's bound state in step with the server. Every answer goes through Apply,
 * whether it answers this player's own move, comes from LoadAsync or is pushed by the gateway's
 * Updated event. Apply rebuilds the boards, piles and hand from the received GameView and then
 * recomputes the status line. Pushed updates and presence changes are posted to the UI dispatcher
 * before they touch bound state. Taps become GameActions according to the phase and whether a card
 * is held, and choosing to reveal instead of place stays a local flag until a slot is tapped.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FlipTwelve.CardArt;
using FlipTwelve.Client.Api;
using FlipTwelve.Contracts;
using FlipTwelve.Engine.State;
using FlipTwelve.Engine.Views;

namespace FlipTwelve.Client.ViewModels;

/// <summary>The game table: piles, card in hand, boards, and what a tap does in the current phase.</summary>
public sealed partial class GameViewModel : ObservableObject
{
    private readonly IGameGateway _gateway;
    private readonly IUiDispatcher _dispatcher;
    /// <summary>
    /// The last received view; it is null until the first Apply, and while it is null UpdateStatus
    /// does nothing.
    /// </summary>
    private GameView? _view;

    public GameViewModel(IGameGateway gateway, IUiDispatcher dispatcher)
    {
        _gateway = gateway;
        _dispatcher = dispatcher;
        // Gateway events may arrive off the UI thread, so each is posted through the dispatcher
        // before bound properties change.
        _gateway.Updated += response => _dispatcher.Post(() => Apply(response));
        _gateway.PresenceChanged += (playerId, isOnline) => _dispatcher.Post(() =>
        {
            // MyBoard is null before the first view, and the null-conditional skips it; presence
            // is set on the existing board objects without rebuilding them.
            foreach (var board in Opponents.Append(MyBoard).Where(board => board?.PlayerId == playerId))
                board!.IsOnline = isOnline;
        });
    }

    public ObservableCollection<PlayerBoardViewModel> Opponents { get; } = new();

    [ObservableProperty]
    private PlayerBoardViewModel? _myBoard;

    [ObservableProperty]
    private string _drawPileImage = CardImages.None;

    [ObservableProperty]
    private int _drawPileCount;

    [ObservableProperty]
    private string _topDiscardImage = CardImages.None;

    /// <summary>
    /// Null while no card is held; the tap handlers use this to tell the draw step from the place
    /// step.
    /// </summary>
    [ObservableProperty]
    private int? _drawnCardValue;

    [ObservableProperty]
    private string _drawnCardImage = CardImages.None;

    [ObservableProperty]
    private string _statusText = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isChoosingCardToReveal;

    [ObservableProperty]
    private bool _isRoundOver;

    /// <summary>Raised once this player has left the table.</summary>
    public event Action? GameLeft;

    /// <summary>Fetches the current table from the server.</summary>
    public async Task LoadAsync()
    {
        // Needs a seat set earlier by create, join or resume; without one only an error is shown.
        if (_gateway.Session is not { } session)
        {
            ErrorMessage = "Du sitzt an keinem Tisch.";
            return;
        }
        // Besides fetching the view, ResumeAsync clears the gateway's seat when the server reports
        // not found.
        var result = await _gateway.ResumeAsync(session);
        if (result.Value is { } response)
            Apply(response);
        else
            ErrorMessage = result.Error?.Message;
    }

    /// <summary>
    /// The toolkit generates TapDrawPileCommand from this method, dropping the Async suffix.
    /// </summary>
    [RelayCommand]
    private Task TapDrawPileAsync() => SendAsync(GameAction.Draw);

    /// <summary>Before drawing: take the top discard. Holding a card: choose a slot to reveal instead.</summary>
    [RelayCommand]
    private Task TapDiscardPileAsync()
    {
        // With no card in hand the tap takes the discard; with one it only enters choose mode and
        // sends nothing.
        if (DrawnCardValue is null)
            return SendAsync(GameAction.TakeDiscard);
        IsChoosingCardToReveal = true;
        UpdateStatus();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void CancelChoosing()
    {
        IsChoosingCardToReveal = false;
        UpdateStatus();
    }

    [RelayCommand]
    private Task NextRoundAsync() => SendAsync(GameAction.NextRound);

    [RelayCommand]
    private async Task LeaveAsync()
    {
        // The result of Leave is ignored, so the seat is cleared and GameLeft raised even if the
        // call failed.
        await _gateway.SendAsync(GameAction.Leave);
        _gateway.ClearSession();
        GameLeft?.Invoke();
    }

    /// <summary>
    /// During the initial reveal a tap reveals that slot. Later it does nothing until a card is
    /// held, then places the card there, or in choose mode discards it and reveals the slot. For
    /// example, holding a 7 after tapping the discard pile, a tap on slot 3 sends DiscardReveal
    /// with index 3.
    /// </summary>
    private Task TapSlotAsync(int index)
    {
        if (_view?.Phase == GamePhase.InitialReveal)
            return SendAsync(GameAction.Reveal, index);
        if (DrawnCardValue is null)
            return Task.CompletedTask;
        return SendAsync(IsChoosingCardToReveal ? GameAction.DiscardReveal : GameAction.Place, index);
    }

    private async Task SendAsync(GameAction action, int? gridIndex = null)
    {
        // Clearing first makes a stale error vanish as soon as a new move is tried.
        ErrorMessage = null;
        var result = await _gateway.SendAsync(action, gridIndex);
        if (result.Value is { } response)
            Apply(response);
        else
            ErrorMessage = result.Error?.Message;
    }

    private void Apply(ActionResponse response)
    {
        // _view must be set here because UpdateStatus, at the end, reads it.
        var view = _view = response.View;
        var me = _gateway.Session?.PlayerId;
        // A player missing from the presence list counts as online.
        bool Online(string id) => response.Presence.FirstOrDefault(item => item.PlayerId == id)?.IsOnline ?? true;
        // Only this player's board gets the tap handler, so taps on opponents' slots do nothing.
        PlayerBoardViewModel Board(PlayerView player) => new(player, player.Id == view.CurrentPlayerId, Online(player.Id),
            player.Id == me ? TapSlotAsync : null);

        // Boards are built anew on every update; MyBoard is null when this player is not in the
        // view.
        MyBoard = view.Players.FirstOrDefault(player => player.Id == me) is { } mine ? Board(mine) : null;
        Opponents.Clear();
        // Players who have left are not shown as opponents.
        foreach (var player in view.Players.Where(player => player.Id != me && !player.HasLeft))
            Opponents.Add(Board(player));

        DrawPileCount = view.DrawPileCount;
        // An empty draw pile shows no image instead of a card back.
        DrawPileImage = view.DrawPileCount > 0 ? CardImages.Back : CardImages.None;
        TopDiscardImage = view.TopDiscardValue is { } top ? CardImages.Front(top) : CardImages.None;
        DrawnCardValue = view.MyDrawnCardValue;
        DrawnCardImage = view.MyDrawnCardValue is { } drawn ? CardImages.Front(drawn) : CardImages.None;
        // Choose mode survives an update only while a card is still held.
        IsChoosingCardToReveal &= DrawnCardValue is not null;
        IsRoundOver = view.Phase == GamePhase.RoundEnded;
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        if (_view is not { } view)
            return;
        // If this player is not in the view, the face-up count is null and null < 2 is false, so
        // the waiting text appears instead of the reveal prompt.
        var me = _gateway.Session?.PlayerId;
        var current = view.Players.FirstOrDefault(player => player.Id == view.CurrentPlayerId);
        // Winners are chosen among players still at the table, and ties name everyone tied; totals
        // of 12, 12 and 30 name both players with 12.
        var active = view.Players.Where(player => !player.HasLeft).ToList();
        // Arms are tried top to bottom, so once the reveal phase is past, any phase with a current
        // player other than me shows whose turn it is before the later arms are reached.
        StatusText = view.Phase switch
        {
            GamePhase.WaitingForPlayers => "Warte auf den Spielstart.",
            GamePhase.InitialReveal when view.Players.FirstOrDefault(player => player.Id == me)?.Grid.Count(slot => slot.State == SlotState.FaceUp) < 2 =>
                $"Runde {view.RoundNumber}: Decke zwei deiner Karten auf.",
            GamePhase.InitialReveal => "Warte, bis alle ihre Startkarten aufgedeckt haben.",
            _ when current is not null && current.Id != me => $"{current.Name} ist am Zug.",
            GamePhase.TurnDraw => "Du bist am Zug: Ziehe vom Stapel oder nimm die oberste Karte der Ablage.",
            GamePhase.TurnPlace when IsChoosingCardToReveal => "Wähle eine verdeckte Karte, die du aufdecken willst.",
            GamePhase.TurnPlace when view.MyDrawnCardCameFromDiscardPile => "Lege die Karte auf eines deiner Felder.",
            GamePhase.TurnPlace => "Lege die Karte auf eines deiner Felder oder tippe auf die Ablage, um sie abzuwerfen.",
            GamePhase.RoundEnded => $"Runde {view.RoundNumber} ist vorbei. Weiter mit „Nächste Runde“.",
            _ => "Spielende! Gewonnen hat: " + string.Join(", ", active
                .Where(player => player.TotalScore == active.Min(other => other.TotalScore))
                .Select(player => player.Name)),
        };
    }
}
