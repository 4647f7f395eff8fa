using CommunityToolkit.Mvvm.ComponentModel;
using FlipTwelve.Engine.State;
using FlipTwelve.Engine.Views;

namespace FlipTwelve.Client.ViewModels;

/// <summary>One player's board: name, scores, turn and presence, and the twelve slots in grid order.</summary>
public sealed partial class PlayerBoardViewModel(PlayerView player, bool isOnTurn, bool isOnline, Func<int, Task>? tapSlot)
    : ObservableObject
{
    public string PlayerId { get; } = player.Id;

    public string Name { get; } = player.Name;

    /// <summary>The sum of the face-up cards.</summary>
    public int VisibleScore { get; } = player.Grid.Where(slot => slot.State == SlotState.FaceUp).Sum(slot => slot.Value ?? 0);

    public int TotalScore { get; } = player.TotalScore;

    public bool IsOnTurn { get; } = isOnTurn;

    [ObservableProperty]
    private bool _isOnline = isOnline;

    public IReadOnlyList<SlotViewModel> Slots { get; } =
        player.Grid.Select((slot, index) => new SlotViewModel(index, slot, tapSlot)).ToList();
}
