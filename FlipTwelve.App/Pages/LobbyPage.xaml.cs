/*
 * Shows the lobby, tries to resume the last game each time the page appears, and navigates to the
 * "game" route when the view model raises GameStarted. Resume and navigation failures are recorded
 * and shown through the view model's ErrorMessage instead of being thrown.
 */
using FlipTwelve.Client.ViewModels;

namespace FlipTwelve.App.Pages;

public partial class LobbyPage : ContentPage {
    private readonly LobbyViewModel _viewModel;

    public LobbyPage(LobbyViewModel viewModel) {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
        _viewModel.GameStarted += OnGameStarted;
    }

    /// <summary>
    /// As an async void override, any exception escaping here would reach no caller, so failures
    /// are caught and reported locally.
    /// </summary>
    protected override async void OnAppearing() {
        base.OnAppearing();
        try {
            await _viewModel.ResumeAsync();
        }
        catch (Exception exception) {
            App.Record("Wiedereinstieg", exception);
            _viewModel.ErrorMessage = "Die letzte Partie liess sich nicht wieder aufnehmen.";
        }
    }

    private void OnGameStarted() {
        // Navigation always runs on the main thread, whichever thread raised the event.
        MainThread.BeginInvokeOnMainThread(async () => {
            try {
                // A current location already containing "game" means the table is open, so
                // repeated GameStarted events push no second page.
                if (Shell.Current.CurrentState.Location.OriginalString.Contains("game", StringComparison.Ordinal)) {
                    return;
                }
                await Shell.Current.GoToAsync("game");
            }
            catch (Exception exception) {
                App.Record("Wechsel zum Spieltisch", exception);
                _viewModel.ErrorMessage = "Der Spieltisch liess sich nicht oeffnen.";
            }
        });
    }
}
