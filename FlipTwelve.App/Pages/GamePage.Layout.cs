/*
 * Builds the game screen in code as a five-row grid whose controls bind by property path to the
 * page's binding context.
 */
using FlipTwelve.Client.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace FlipTwelve.App.Pages;

public partial class GamePage : ContentPage
{
    public GamePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The IsNotNull converter, which shows the drawn card only while DrawnCardValue is set, is
    /// looked up in page resources first and then in application resources.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "FlipTwelve";
        BackgroundColor = Color.FromArgb("#14243A");

        var mutedText = Color.FromArgb("#A9C0DA");

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            Padding = new Thickness(12),
            RowSpacing = 10
        };

        // Opponents
        var opponentsLayout = new HorizontalStackLayout { Spacing = 14 };
        opponentsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Opponents"));
        BindableLayout.SetItemTemplate(opponentsLayout, CreatePlayerBoardTemplate());

        var opponentsScroll = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            Content = opponentsLayout
        };
        Grid.SetRow(opponentsScroll, 0);
        root.Children.Add(opponentsScroll);

        // Piles and card in hand
        var pilesLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 28 };
        Grid.SetRow(pilesLayout, 1);

        var drawPileImage = new Image { WidthRequest = 70, HeightRequest = 109, Aspect = Aspect.AspectFit };
        drawPileImage.SetBinding(Image.SourceProperty, new Binding("DrawPileImage"));
        var drawPileTap = new TapGestureRecognizer();
        drawPileTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapDrawPileCommand"));
        drawPileImage.GestureRecognizers.Add(drawPileTap);

        var drawPileCount = new Label { TextColor = mutedText, FontSize = 12, HorizontalOptions = LayoutOptions.Center };
        drawPileCount.SetBinding(Label.TextProperty, new Binding("DrawPileCount", stringFormat: "Stapel ({0})"));

        pilesLayout.Children.Add(new VerticalStackLayout { Spacing = 4, Children = { drawPileImage, drawPileCount } });

        var discardGrid = new Grid { WidthRequest = 70, HeightRequest = 109 };
        var discardTap = new TapGestureRecognizer();
        discardTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapDiscardPileCommand"));
        discardGrid.GestureRecognizers.Add(discardTap);

        discardGrid.Children.Add(new Border
        {
            StrokeThickness = 1,
            Stroke = new SolidColorBrush(Color.FromArgb("#33FFFFFF")),
            BackgroundColor = Color.FromArgb("#0DFFFFFF"),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) }
        });

        var discardImage = new Image { Aspect = Aspect.AspectFit };
        discardImage.SetBinding(Image.SourceProperty, new Binding("TopDiscardImage"));
        discardGrid.Children.Add(discardImage);

        var discardLabel = new Label { Text = "Ablage", TextColor = mutedText, FontSize = 12, HorizontalOptions = LayoutOptions.Center };

        pilesLayout.Children.Add(new VerticalStackLayout { Spacing = 4, Children = { discardGrid, discardLabel } });

        var isNotNull = Resources.TryGetValue("IsNotNull", out var resource)
            ? resource
            : Application.Current?.Resources["IsNotNull"];

        var drawnCardLayout = new VerticalStackLayout { Spacing = 4 };
        drawnCardLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DrawnCardValue", converter: (IValueConverter)isNotNull));

        var drawnCardImage = new Image { WidthRequest = 70, HeightRequest = 109, Aspect = Aspect.AspectFit };
        drawnCardImage.SetBinding(Image.SourceProperty, new Binding("DrawnCardImage"));

        drawnCardLayout.Children.Add(new Border
        {
            StrokeThickness = 3,
            Stroke = Brush.White,
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Content = drawnCardImage
        });
        drawnCardLayout.Children.Add(new Label { Text = "in der Hand", TextColor = mutedText, FontSize = 12, HorizontalOptions = LayoutOptions.Center });

        pilesLayout.Children.Add(drawnCardLayout);
        root.Children.Add(pilesLayout);

        // Status
        var statusLayout = new VerticalStackLayout { Spacing = 2 };
        Grid.SetRow(statusLayout, 2);

        var statusLabel = new Label { TextColor = Colors.White, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center };
        statusLabel.SetBinding(Label.TextProperty, new Binding("StatusText"));
        statusLayout.Children.Add(statusLabel);

        var errorLabel = new Label { TextColor = Color.FromArgb("#F1A6A6"), FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        statusLayout.Children.Add(errorLabel);

        root.Children.Add(statusLayout);

        // Own board
        var boardLayout = new VerticalStackLayout { Spacing = 6, VerticalOptions = LayoutOptions.Center };
        Grid.SetRow(boardLayout, 3);

        var slotsView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            HeightRequest = 330,
            WidthRequest = 300,
            HorizontalOptions = LayoutOptions.Center,
            ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 4 },
            ItemTemplate = new DataTemplate(CreateSlotView)
        };
        slotsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MyBoard.Slots"));
        boardLayout.Children.Add(slotsView);

        var scoreLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };

        var nameLabel = new Label { TextColor = Colors.White, FontSize = 16 };
        nameLabel.SetBinding(Label.TextProperty, new Binding("MyBoard.Name"));
        scoreLayout.Children.Add(nameLabel);

        var visibleScoreLabel = new Label { TextColor = mutedText };
        visibleScoreLabel.SetBinding(Label.TextProperty, new Binding("MyBoard.VisibleScore", stringFormat: "offen: {0}"));
        scoreLayout.Children.Add(visibleScoreLabel);

        var totalScoreLabel = new Label { TextColor = mutedText };
        totalScoreLabel.SetBinding(Label.TextProperty, new Binding("MyBoard.TotalScore", stringFormat: "gesamt: {0}"));
        scoreLayout.Children.Add(totalScoreLabel);

        boardLayout.Children.Add(scoreLayout);
        root.Children.Add(boardLayout);

        // Actions
        var actionsLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 12 };
        Grid.SetRow(actionsLayout, 4);

        var cancelButton = new Button { Text = "Abwerfen abbrechen", BackgroundColor = Color.FromArgb("#3A5A7F"), TextColor = Colors.White };
        cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelChoosingCommand"));
        cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsChoosingCardToReveal"));
        actionsLayout.Children.Add(cancelButton);

        var nextRoundButton = new Button { Text = "Nächste Runde", BackgroundColor = Color.FromArgb("#7CC24A"), TextColor = Color.FromArgb("#14243A") };
        nextRoundButton.SetBinding(Button.CommandProperty, new Binding("NextRoundCommand"));
        nextRoundButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRoundOver"));
        actionsLayout.Children.Add(nextRoundButton);

        var leaveButton = new Button { Text = "Partie verlassen", BackgroundColor = Color.FromArgb("#1D3552"), TextColor = mutedText };
        leaveButton.SetBinding(Button.CommandProperty, new Binding("LeaveCommand"));
        actionsLayout.Children.Add(leaveButton);

        root.Children.Add(actionsLayout);

        Content = root;
    }
}
