using CommunityToolkit.Mvvm.Input;
using FlipTwelve.CardArt;
using FlipTwelve.Engine.State;
using FlipTwelve.Engine.Views;

namespace FlipTwelve.Client.ViewModels;

/// <summary>One field of a grid. Only my own slots carry a tap handler; an opponent's does nothing.</summary>
public sealed partial class SlotViewModel(int index, SlotView slot, Func<int, Task>? tap)
{
    public int Index { get; } = index;

    public bool IsCleared { get; } = slot.State == SlotState.Cleared;

    public bool HasCard => !IsCleared;

    public string ImageSource { get; } = slot.State switch
    {
        SlotState.FaceUp => CardImages.Front(slot.Value ?? 0),
        SlotState.FaceDown => CardImages.Back,
        _ => CardImages.None,
    };

    [RelayCommand]
    private Task TapAsync() => tap?.Invoke(Index) ?? Task.CompletedTask;
}
