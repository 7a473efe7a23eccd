/*
 * Builds the visual for one player row in the match selection popup, bound to an item exposing
 * IsVisible, IsSelected and FullName. Tapping the row calls SelectPlayer. IsSelected drives the
 * row background and decides which of two icon/label pairs is shown, with the two members of each
 * pair bound in opposite senses.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using Norlatia.Models;
using Norlatia.Services;
using RalbeVik.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace RalbeVik.Views;

public partial class PlayMatchSelectionPopup : Popup {

    /// <summary>
    /// Each call returns a new grid, so every row gets its own controls and tap handler. The
    /// bindings resolve against whatever BindingContext the row is given.
    /// </summary>
    private Grid CreatePlayerTemplate() {
        var grid = new Grid {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(0)
        };
        grid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
        // The converter turns IsSelected into the row's background color.
        grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: new BoolToPrimaryTransparentColorConverter()));

        // The gesture is on the whole grid, so a tap anywhere on the row reaches SelectPlayer.
        var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        tapGesture.Tapped += SelectPlayer;
        grid.GestureRecognizers.Add(tapGesture);

        // One 24-unit row, with a 20-unit icon column, a 10-unit gap and a last column that takes
        // the remaining width for the name.
        grid.RowDefinitions.Add(new RowDefinition(new GridLength(24)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(20)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(10)));
        grid.ColumnDefinitions.Add(new ColumnDefinition());

        var selectedIcon = new Image {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Source = new FontImageSource {
                FontFamily = "maticons",
                Glyph = "\uF134",
                Size = 16,
                Color = Colors.White
            }
        };
        Grid.SetColumn(selectedIcon, 0);
        // Both icons sit in column 0. Inverse IsSelected bindings keep exactly one of them
        // visible.
        selectedIcon.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
        grid.Children.Add(selectedIcon);

        var unselectedIconSource = new FontImageSource {
            FontFamily = "maticons",
            Glyph = "\uF15A",
            Size = 16
        };
        Application.Current.Resources.TryGetValue("DefaultText", out var defaultText);
        // The same resource is passed for light and dark themes, so the unselected icon color does
        // not change with the theme.
        unselectedIconSource.SetAppTheme(FontImageSource.ColorProperty, defaultText, defaultText);
        var unselectedIcon = new Image {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            Source = unselectedIconSource
        };
        Grid.SetColumn(unselectedIcon, 0);
        unselectedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: new InvertedBoolConverter()));
        grid.Children.Add(unselectedIcon);

        // The white text matches the selected icon. The unselected label below keeps its default
        // text color.
        var selectedName = new Label {
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = Colors.White
        };
        Grid.SetColumn(selectedName, 2);
        selectedName.SetBinding(Label.TextProperty, "FullName");
        selectedName.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
        grid.Children.Add(selectedName);

        var unselectedName = new Label {
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(unselectedName, 2);
        unselectedName.SetBinding(Label.TextProperty, "FullName");
        unselectedName.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: new InvertedBoolConverter()));
        grid.Children.Add(unselectedName);

        return grid;
    }
}
