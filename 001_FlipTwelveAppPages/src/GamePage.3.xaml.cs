using FlipTwelve.App.Converters;
using FlipTwelve.Client.Services;
using FlipTwelve.Client.ViewModels;

namespace FlipTwelve.App.Pages;

public partial class GamePage : ContentPage
{
    /// <summary>
    /// View model is bound as BindingContext; all bindings below resolve against it.
    /// </summary>
    public GamePage(GameViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// Builds the UI in code; string paths like "MyBoard.Slots" are unchecked at compile time.
    /// </summary>
    private void InitializeComponent()
    {
        var opponents = new CollectionView { ItemsLayout = LinearItemsLayout.Horizontal };
        opponents.SetBinding(ItemsView.ItemsSourceProperty, nameof(GameViewModel.Opponents));

        var drawPile = new Image { WidthRequest = 80, HeightRequest = 110 };
        drawPile.SetBinding(Image.SourceProperty, nameof(GameViewModel.DrawPileImage));
        var drawTap = new TapGestureRecognizer();
        drawTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(GameViewModel.TapDrawPileCommand));
        drawPile.GestureRecognizers.Add(drawTap);

        var drawCount = new Label { HorizontalOptions = LayoutOptions.Center };
        drawCount.SetBinding(Label.TextProperty, nameof(GameViewModel.DrawPileCount));

        var discardPile = new Image { WidthRequest = 80, HeightRequest = 110 };
        var discardTap = new TapGestureRecognizer();
        discardTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(GameViewModel.TapDiscardPileCommand));
        discardPile.GestureRecognizers.Add(discardTap);
        discardPile.SetBinding(Image.SourceProperty, nameof(GameViewModel.TopDiscardImage));

        var drawnValue = new Label { HorizontalOptions = LayoutOptions.Center };
        drawnValue.SetBinding(Label.TextProperty, nameof(GameViewModel.DrawnCardValue));

        var drawnCard = new Image { WidthRequest = 80, HeightRequest = 110 };
        drawnCard.SetBinding(Image.SourceProperty, nameof(GameViewModel.DrawnCardImage));

        var piles = new HorizontalStackLayout
        {
            Spacing = 16,
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                new VerticalStackLayout { Children = { drawPile, drawCount } },
                discardPile,
                new VerticalStackLayout { Children = { drawnCard, drawnValue } }
            }
        };

        var status = new Label { HorizontalOptions = LayoutOptions.Center };
        status.SetBinding(Label.TextProperty, nameof(GameViewModel.StatusText));

        var error = new Label { TextColor = Colors.Red, HorizontalOptions = LayoutOptions.Center };
        error.SetBinding(Label.TextProperty, nameof(GameViewModel.ErrorMessage));

        var mySlots = new CollectionView { ItemsLayout = new GridItemsLayout(4, ItemsLayoutOrientation.Vertical) };
        mySlots.SetBinding(ItemsView.ItemsSourceProperty, "MyBoard.Slots");

        var myName = new Label { FontAttributes = FontAttributes.Bold };
        myName.SetBinding(Label.TextProperty, "MyBoard.Name");

        var visibleScore = new Label();
        visibleScore.SetBinding(Label.TextProperty, "MyBoard.VisibleScore");

        var totalScore = new Label();
        totalScore.SetBinding(Label.TextProperty, "MyBoard.TotalScore");

        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, nameof(GameViewModel.CancelChoosingCommand));
        cancelButton.SetBinding(VisualElement.IsVisibleProperty, nameof(GameViewModel.IsChoosingCardToReveal));

        var nextRoundButton = new Button { Text = "Next round" };
        nextRoundButton.SetBinding(Button.CommandProperty, nameof(GameViewModel.NextRoundCommand));
        nextRoundButton.SetBinding(VisualElement.IsVisibleProperty, nameof(GameViewModel.IsRoundOver));

        var leaveButton = new Button { Text = "Leave" };
        leaveButton.SetBinding(Button.CommandProperty, nameof(GameViewModel.LeaveCommand));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 12,
                Spacing = 10,
                Children =
                {
                    opponents,
                    piles,
                    status,
                    error,
                    mySlots,
                    new HorizontalStackLayout { Spacing = 12, Children = { myName, visibleScore, totalScore } },
                    cancelButton,
                    nextRoundButton,
                    leaveButton
                }
            }
        };
    }
}
