/*
 * Holds one lobby row, keyed by a fixed player id, whose name, host, online and self flags the
 * lobby view model overwrites in place on each server update.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FlipTwelve.Client.ViewModels;

public sealed partial class LobbyPlayerViewModel : ObservableObject
{
    public string PlayerId { get; }

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private bool _isHost;

    [ObservableProperty]
    private bool _isOnline;

    [ObservableProperty]
    private bool _isMe;

    public LobbyPlayerViewModel(string playerId)
    {
        _name = string.Empty;
        _isOnline = true;
        PlayerId = playerId;
    }
}
