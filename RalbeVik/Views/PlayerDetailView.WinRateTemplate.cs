/*
 * Builds, in code, the row template for a list of win-rate records. Each row has a name column and
 * two fixed-width columns, and each of those shows wins, matches and percent from bound
 * properties. CreateWinRateTemplate assembles the grid and calls CreateRateStack once per rate
 * column. CreateRateStack interleaves bound labels with literal ones. Colors come from
 * FindStaticResource.
 */
using Norlatia.Models.Dto;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace RalbeVik.Views;

public partial class PlayerDetailView : BasePage
{
    private DataTemplate CreateWinRateTemplate()
    {
        // The factory runs for each realized item, so every row gets its own grid and labels, and
        // bindings resolve against that item's BindingContext.
        return new DataTemplate(() =>
        {
            // The star column takes whatever width the two 100-unit columns leave, so a 350-wide
            // row gives the name 150.
            var grid = new Grid
            {
                BackgroundColor = (Color)FindStaticResource("White"),
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(new GridLength(100))
                },
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(28))
                }
            };

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(PlayerStatsWinRate.DisplayName));
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            // The "With" properties fill column 1 and the "Against" properties fill column 2, in
            // the same layout.
            grid.Children.Add(CreateRateStack(
                nameof(PlayerStatsWinRate.WithWinCount),
                nameof(PlayerStatsWinRate.WithMatchCount),
                nameof(PlayerStatsWinRate.WithWinPercent),
                1));

            grid.Children.Add(CreateRateStack(
                nameof(PlayerStatsWinRate.AgainstWinCount),
                nameof(PlayerStatsWinRate.AgainstMatchCount),
                nameof(PlayerStatsWinRate.AgainstWinPercent),
                2));

            // The 1-unit bottom padding lets the DefaultText background show below the grid as a
            // thin separator line between rows; the grid itself covers the rest in White.
            return new ContentView
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = (Color)FindStaticResource("DefaultText"),
                Content = grid
            };
        });
    }

    /// <summary>
    /// Alternates three bound labels with three literal ones, so 3 wins of 4 matches at 75 reads as
    /// 3/4(75%), with 2-unit gaps between the pieces.
    /// </summary>
    private static HorizontalStackLayout CreateRateStack(string winCountPath, string matchCountPath, string winPercentPath, int column)
    {
        var stack = new HorizontalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(stack, column);

        stack.Children.Add(CreateBoundLabel(winCountPath));
        stack.Children.Add(CreateTextLabel("/"));
        stack.Children.Add(CreateBoundLabel(matchCountPath));
        stack.Children.Add(CreateTextLabel("("));
        stack.Children.Add(CreateBoundLabel(winPercentPath));
        stack.Children.Add(CreateTextLabel("%)"));

        return stack;
    }

    /// <summary>
    /// The path is relative to the row's BindingContext, and without a converter the value's string
    /// form is shown.
    /// </summary>
    private static Label CreateBoundLabel(string path)
    {
        var label = new Label { FontSize = 12 };
        label.SetBinding(Label.TextProperty, path);
        return label;
    }

    private static Label CreateTextLabel(string text)
    {
        return new Label { Text = text, FontSize = 12 };
    }

    /// <summary>
    /// Page resources win over application resources for the same key, and a key found in neither
    /// yields null.
    /// </summary>
    private object FindStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }
}
