/*
 * Loads the game view model's state each time the page appears, and returns to the lobby route
 * when the model raises GameLeft. Failures in either step are recorded and shown through the
 * model's ErrorMessage.
 */
using System;

using FlipTwelve.Client.ViewModels;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FlipTwelve.App.Pages;

/// <summary>Der Spieltisch mit dem Zwoelerfeld.</summary>
public partial class GamePage : ContentPage
{
    /// <summary>Erstellt die Spielseite mit ihrem Ansichtsmodell.</summary>
    public GamePage(GameViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.GameLeft += OnGameLeft;
    }

    private readonly GameViewModel _viewModel;

    private void OnGameLeft()
    {
        // Navigation is queued onto the main thread, so this works whichever thread raises
        // GameLeft.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await Shell.Current.GoToAsync("//lobby");
            }
            catch (Exception exception)
            {
                App.Record("Rueckkehr zur Lobby", exception);

                _viewModel.ErrorMessage = "Die Lobby liess sich nicht oeffnen.";
            }
        });
    }

    /// <summary>
    /// Nothing awaits an async void override, so exceptions must be caught here. LoadAsync runs
    /// again on every appearance.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            await _viewModel.LoadAsync();
        }
        catch (Exception exception)
        {
            App.Record("Spieltisch laden", exception);

            _viewModel.ErrorMessage = "Der Spielstand konnte nicht geladen werden.";
        }
    }
}
