using FlipTwelve.App.Services;
using FlipTwelve.Client.ViewModels;
using Microsoft.Maui.Devices;

namespace FlipTwelve.App.Pages;

public partial class GamePage : ContentPage
{
    public GamePage()
    {
        InitializeComponent();
        // Twelve numbered slots come first, then six named slots; with the board's three columns
        // these eighteen items fill six rows.
        SlotBoard.ItemsSource = Enumerable.Range(0, 12)
            .Select(i => new SlotViewModel(i.ToString(), i))
            .Concat(new SlotViewModel[]
            {
                new("sTop",         GameConstants.SlotSTop),
                new("sRightTop",    GameConstants.SlotSRightTop),
                new("sRightBottom", GameConstants.SlotSRightBottom),
                new("sBottom",      GameConstants.SlotSBottom),
                new("sLeftBottom",  GameConstants.SlotSLeftBottom),
                new("sLeftTop",     GameConstants.SlotSLeftTop),
            })
            .ToList();
    }

    private void OnGuideClicked(object sender, EventArgs e)
    {
        Overlay.IsVisible = !Overlay.IsVisible;
    }

    private void OnNewGameClicked(object sender, EventArgs e)
    {
    }

    private void OnGiftClicked(object sender, EventArgs e)
    {
        Overlay.IsVisible = true;
    }

    private void TurnGuide_OnTapped(object sender, TappedEventArgs e)
    {
        // The overlay spans all four rows, so tapping anywhere on it closes it.
        Overlay.IsVisible = false;
    }
}
