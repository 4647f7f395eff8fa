/*
 * Drives the lobby screen: it validates name and code, creates or joins a game through the
 * gateway, saves the resulting session, opens the live connection and mirrors server updates into
 * the player list. Gateway events arrive off the UI path and are posted through the dispatcher
 * before touching state. ResumeAsync restores a saved session for the current server address once
 * per launch. Any response whose phase has left waiting-for-players raises GameStarted.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FlipTwelve.Client.Api;
using FlipTwelve.Client.Session;

namespace FlipTwelve.Client.ViewModels;

public sealed partial class LobbyViewModel : ObservableObject
{
    /// <summary>
    /// Checked against the trimmed code, so "  ab " becomes "ab", has length 2 and is rejected
    /// before any request is sent.
    /// </summary>
    private const int MinimumCodeLength = 4;
    private const int MinimumPlayers = 2;

    private readonly IGameGateway _gateway;
    private readonly IUiDispatcher _dispatcher;
    private readonly IServerAddress _address;
    private readonly ISessionStore _sessions;

    [ObservableProperty]
    private bool _isAddressPanelOpen;

    [ObservableProperty]
    private string? _addressMessage;

    /// <summary>
    /// Set only when a resume fails but the gateway still holds a session, so the user can drop
    /// that session by hand.
    /// </summary>
    [ObservableProperty]
    private bool _canForgetSession;

    /// <summary>True once we walked through resuming, even when a wrinkle made us stop early.</summary>
    private bool _resumed;

    public LobbyViewModel(
        IGameGateway gateway,
        IUiDispatcher dispatcher,
        IServerAddress address,
        ISessionStore sessions)
    {
        _gateway = gateway;
        _dispatcher = dispatcher;
        _address = address;
        _sessions = sessions;
        // Assigns the backing field directly, so no change notification fires while the object is
        // still being built.
        _serverAddressText = address.Current.ToString();

        // These handlers stay attached for the object's lifetime; every event is routed through
        // the dispatcher so the observable properties and the Players collection change only
        // there.
        _gateway.Updated += response => _dispatcher.Post(() => Apply(response));
        _gateway.PresenceChanged += (playerId, isOnline) =>
            _dispatcher.Post(() => SetPresence(playerId, isOnline));
        _gateway.ConnectionFailed += message => _dispatcher.Post(() => ErrorMessage = message);
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    private bool _isHost;

    [ObservableProperty]
    private string _serverAddressText = string.Empty;

    [ObservableProperty]
    private string _playerName = string.Empty;

    [ObservableProperty]
    private string _secretCode = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _hasJoined;

    public ObservableCollection<LobbyPlayerViewModel> Players { get; } = new();

    /// <summary>
    /// Players.Count changes raise nothing by themselves, so ClearTable and UpdatePlayers raise
    /// CanStart explicitly after changing the list.
    /// </summary>
    public bool CanStart => IsHost && Players.Count >= MinimumPlayers;

    /// <summary>Raised once the server has moved the lobby into the game.</summary>
    public event Action? GameStarted;

    [RelayCommand]
    private async Task CreateGameAsync()
        => await EnterAsync((code, name) => _gateway.CreateGameAsync(code, name));

    [RelayCommand]
    private async Task JoinGameAsync()
        => await EnterAsync((code, name) => _gateway.JoinGameAsync(code, name));

    [RelayCommand]
    private async Task StartGameAsync()
    {
        ErrorMessage = null;
        IsBusy = true;
        try
        {
            var result = await _gateway.SendAsync(GameAction.Start);
            // A successful start is reflected through Apply, which raises GameStarted once the
            // phase has moved on; on failure only the error text is shown.
            if (result.Value is { } response)
            {
                Apply(response);
                return;
            }
            ErrorMessage = result.Error?.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ToggleAddressPanel()
    {
        IsAddressPanelOpen = !IsAddressPanelOpen;
        if (IsAddressPanelOpen)
        {
            ServerAddressText = _address.Current.ToString();
            AddressMessage = null;
        }
    }

    [RelayCommand]
    private async Task ApplyServerAddressAsync()
    {
        // On a rejected address the typed text is left as it is so the user can correct it.
        if (!_address.TrySet(ServerAddressText))
        {
            AddressMessage = "Bitte eine vollstaendige Adresse angeben, etwa https://api.example.de/";
            return;
        }

        // Drops the existing connection so later calls use the new address, then shows the address
        // in the form the store now holds.
        await _gateway.DisconnectAsync();
        ServerAddressText = _address.Current.ToString();
        AddressMessage = "Adresse uebernommen.";
    }

    [RelayCommand]
    private async Task ResetServerAddressAsync()
    {
        _address.ResetToDefault();
        await _gateway.DisconnectAsync();
        ServerAddressText = _address.Current.ToString();
        AddressMessage = "Vorgabe wiederhergestellt.";
    }

    /// <summary>
    /// Called when the app returns to the foreground.
    /// </summary>
    public async Task ResumeAsync()
    {
        // Runs on every resume, ahead of the one-shot guard: a table joined earlier whose gateway
        // session has since gone is emptied.
        if (HasJoined && _gateway.Session is null)
        {
            ClearTable();
            return;
        }

        // One attempt per launch.
        if (_resumed)
        {
            return;
        }
        // Set before loading, so a missing session or a failed attempt is not retried until the
        // next launch.
        _resumed = true;

        // Sessions are looked up by the current server address, matching how EnterAsync saves
        // them.
        var session = _sessions.Load(_address.Current);
        if (session is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            var resumed = await _gateway.ResumeAsync(session);
            if (resumed.Value is { } response)
            {
                HasJoined = true;
                SecretCode = session.SecretCode;
                Apply(response);

                var connected = await _gateway.ConnectAsync();
                if (!connected.Success)
                {
                    ErrorMessage = connected.Error?.Message;
                }
                return;
            }

            // A failed resume that also left the gateway without a session clears the stored one
            // silently; otherwise the error stays visible and forgetting is offered.
            if (_gateway.Session is null)
            {
                _sessions.Clear();
                return;
            }

            ErrorMessage = resumed.Error?.Message;
            CanForgetSession = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ClearTable()
    {
        HasJoined = false;
        IsHost = false;
        SecretCode = string.Empty;
        ErrorMessage = null;
        CanForgetSession = false;
        Players.Clear();
        // Clearing the collection does not refresh CanStart, so it is raised here.
        OnPropertyChanged(nameof(CanStart));
    }

    /// <summary>
    /// Gives up on a saved session that no longer works.
    /// </summary>
    [RelayCommand]
    private void ForgetSession()
    {
        _sessions.Clear();
        _gateway.ClearSession();
        CanForgetSession = false;
        ErrorMessage = null;
    }

    /// <summary>
    /// Both create and join share this flow; the delegate receives the trimmed code first and the
    /// trimmed name second.
    /// </summary>
    private async Task EnterAsync(Func<string, string, Task<GatewayResult<Contracts.JoinedGameResponse>>> enter)
    {
        var name = PlayerName.Trim();
        var code = SecretCode.Trim();
        if (name.Length == 0)
        {
            ErrorMessage = "Bitte gib deinen Namen ein.";
            return;
        }
        if (code.Length < MinimumCodeLength)
        {
            ErrorMessage = "Der Secret Code braucht mindestens vier Zeichen.";
            return;
        }

        ErrorMessage = null;
        IsBusy = true;
        try
        {
            var result = await enter(code, name);
            if (result.Value is not { } joined)
            {
                ErrorMessage = result.Error?.Message;
                return;
            }

            HasJoined = true;
            UpdatePlayers(joined.View.Players, joined.Presence);

            // The session is saved only when the gateway reports one after entering.
            if (_gateway.Session is { } current)
            {
                _sessions.Save(current, _address.Current);
            }

            // A failed connection shows its error but leaves HasJoined true and the saved session
            // in place.
            var connected = await _gateway.ConnectAsync();
            if (!connected.Success)
            {
                ErrorMessage = connected.Error?.Message;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void SetPresence(string playerId, bool isOnline)
    {
        // An id with no matching row is ignored.
        foreach (var player in Players.Where(player => player.PlayerId == playerId))
        {
            player.IsOnline = isOnline;
        }
    }

    private void Apply(Contracts.ActionResponse response)
    {
        UpdatePlayers(response.View.Players, response.Presence);
        // Raised on each applied response outside the waiting phase, so repeated updates after the
        // start raise it again.
        if (response.View.Phase != Engine.State.GamePhase.WaitingForPlayers)
        {
            GameStarted?.Invoke();
        }
    }

    private void UpdatePlayers(
        IReadOnlyList<Engine.Views.PlayerView> players,
        IReadOnlyList<Contracts.PlayerPresence> presence)
    {
        // Rows whose id the server no longer lists are removed first; ToList snapshots them so the
        // collection is not changed while it is being enumerated.
        foreach (var removed in Players.Where(existing => players.All(player => player.Id != existing.PlayerId)).ToList())
        {
            Players.Remove(removed);
        }

        for (var index = 0; index < players.Count; index++)
        {
            var player = players[index];
            var row = Players.FirstOrDefault(existing => existing.PlayerId == player.Id);
            if (row is null)
            {
                row = new LobbyPlayerViewModel(player.Id);
                // New rows go at the server's position, clamped to the list end; existing rows are
                // not moved. With rows [A, B] and server order [C, A, B], C is inserted at 0,
                // giving [C, A, B].
                Players.Insert(Math.Min(index, Players.Count), row);
            }

            row.Name = player.Name;
            row.IsHost = player.IsHost;
            row.IsMe = player.Id == _gateway.Session?.PlayerId;
            // A player with no presence entry is treated as online.
            row.IsOnline = presence.FirstOrDefault(item => item.PlayerId == player.Id)?.IsOnline ?? true;
        }

        // Host status follows the row that is both this client's player and marked host, so it is
        // false when the gateway has no session.
        IsHost = Players.Any(player => player.IsMe && player.IsHost);
        OnPropertyChanged(nameof(CanStart));
    }
}
