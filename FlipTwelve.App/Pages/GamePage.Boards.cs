/*
 * Builds the game page's player boards in code and binds each element by property name, so every
 * view shows whichever item its container hands it. The board template holds a header row of
 * labels bound to a PlayerBoardViewModel, then a slot grid fed from that model's Slots. Each slot
 * view comes from CreateSlotView and binds to one SlotViewModel.
 */
using FlipTwelve.Client.ViewModels;

namespace FlipTwelve.App.Pages;

public partial class GamePage : ContentPage
{
    // One player's board: a header row (name, score, turn marker, offline tag)
    // above a four-column grid of that player's slots.
    private DataTemplate CreatePlayerBoardTemplate() => new DataTemplate(() =>
    {
        var board  = new VerticalStackLayout { Spacing = 4 };
        var header = new HorizontalStackLayout { Spacing = 6 };

        var nameLabel = new Label { TextColor = Colors.White, FontSize = 14 };
        nameLabel.SetBinding(Label.TextProperty, nameof(PlayerBoardViewModel.Name));
        header.Children.Add(nameLabel);

        var scoreLabel = new Label { TextColor = Color.FromArgb("#A9C0DA"), FontSize = 14 };
        scoreLabel.SetBinding(Label.TextProperty, nameof(PlayerBoardViewModel.VisibleScore));
        header.Children.Add(scoreLabel);

        var turnMarker = new Label { Text = "●", TextColor = Color.FromArgb("#7CC24A"), FontSize = 14 };
        turnMarker.SetBinding(VisualElement.IsVisibleProperty, nameof(PlayerBoardViewModel.IsOnTurn));
        header.Children.Add(turnMarker);

        // Page resources are checked first, then the application's; if neither has the key the
        // indexer throws, and a found value that is not an IValueConverter fails the cast.
        var invertedBool = (IValueConverter)(Resources.TryGetValue("InvertedBool", out var local)
            ? local
            : Application.Current!.Resources["InvertedBool"]);

        var offlineLabel = new Label { Text = "offline", TextColor = Color.FromArgb("#F1A6A6"), FontSize = 11 };
        // With the inverted converter, the tag shows exactly when IsOnline is false.
        offlineLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(PlayerBoardViewModel.IsOnline), converter: invertedBool));
        header.Children.Add(offlineLabel);

        board.Children.Add(header);

        var slots = new CollectionView();
        slots.SetBinding(ItemsView.ItemsSourceProperty, nameof(PlayerBoardViewModel.Slots));
        // At four columns, 124 wide gives each slot about 31 units; each row takes 46 plus a
        // margin of 1 on each side, so 48, and 150 high fits about three rows.
        slots.WidthRequest  = 124;
        slots.HeightRequest = 150;
        slots.SelectionMode = SelectionMode.None;
        slots.ItemsLayout   = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 4 };
        // The factory runs once per slot view the list creates, so slots never share element
        // instances.
        slots.ItemTemplate  = new DataTemplate(CreateSlotView);
        board.Children.Add(slots);

        return board;
    });

    // One slot: an outline once cleared, the card image while it holds one; the tap reaches the
    // game view model for my own slots only.
    private View CreateSlotView()
    {
        // A Grid with no row or column definitions stacks both children in one cell, and their
        // IsVisible bindings decide which one shows.
        var slot = new Grid { Margin = new Thickness(1), HeightRequest = 46 };

        var outline = new Border
        {
            StrokeThickness = 1,
            Stroke = new SolidColorBrush(Color.FromArgb("#33FFFFFF")),
            BackgroundColor = Colors.Transparent,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(3) }
        };
        outline.SetBinding(VisualElement.IsVisibleProperty, nameof(SlotViewModel.IsCleared));
        slot.Children.Add(outline);

        var image = new Image { Aspect = Aspect.AspectFit };
        image.SetBinding(Image.SourceProperty, nameof(SlotViewModel.ImageSource));
        image.SetBinding(VisualElement.IsVisibleProperty, nameof(SlotViewModel.HasCard));
        slot.Children.Add(image);

        var tap = new TapGestureRecognizer();
        // The recognizer inherits the slot's binding context, so this resolves against that
        // SlotViewModel's TapCommand.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SlotViewModel.TapCommand));
        slot.GestureRecognizers.Add(tap);

        return slot;
    }
}
