/*
 * Builds, in code, the item template for a match's list of goals on the match detail page.
 * CreateGoalTemplate returns a DataTemplate whose factory lays out each goal in a five-column
 * grid: the scorer's name and details go on the scoring team's side, and the running score sits in
 * the middle. The two helpers supply the elapsed-time label and the offense icons, and colours
 * come from GetResourceColor.
 */
using CommunityToolkit.Maui.Converters;
using RalbeVik.Converters;
using Norlatia.Models;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

[QueryProperty(nameof(MatchModel), nameof(MatchModel))]
public partial class MatchDetailView : BasePage
{
    /// <summary>
    /// The view model is set as the page's binding context only after InitializeComponent has built
    /// the page's elements.
    /// </summary>
    public MatchDetailView(MatchDetailViewModel matchDetailViewModel)
    {
        InitializeComponent();
        BindingContext = matchDetailViewModel;
    }

    private DataTemplate CreateGoalTemplate()
    {
        // The factory runs once for each displayed item, so every goal gets its own new grid,
        // labels and bindings.
        return new DataTemplate(() =>
        {
            // The outer columns are fixed at 135 and the rest is split 2:1:2, so in a 400-wide row
            // the middle 130 gives 52 to each score and 26 to the colon.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(24)),
                    new RowDefinition(new GridLength(20))
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(135)),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(135))
                },
                Padding = new Thickness(0, 5)
            };

            var teamAPlayerLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };
            teamAPlayerLabel.SetBinding(Label.TextProperty, "PlayerDisplayName");
            Grid.SetColumn(teamAPlayerLabel, 0);
            // Team A's name and details show only when IsTeamAGoal is true, and team B's use the
            // inverted value, so each goal shows its scorer on one side only.
            teamAPlayerLabel.SetBinding(VisualElement.IsVisibleProperty, "IsTeamAGoal");
            grid.Children.Add(teamAPlayerLabel);

            var teamAInfo = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 8
            };
            Grid.SetRow(teamAInfo, 1);
            Grid.SetColumn(teamAInfo, 0);
            teamAInfo.SetBinding(VisualElement.IsVisibleProperty, "IsTeamAGoal");
            teamAInfo.Children.Add(CreateElapsedTimeLabel());
            teamAInfo.Children.Add(CreatePositionIcon("\uF4B8", false));
            teamAInfo.Children.Add(CreatePositionIcon("\uF77F", true));
            grid.Children.Add(teamAInfo);

            // Both scores and the colon span both rows and are centred vertically. Team A's score
            // is end-aligned and team B's start-aligned, so they meet at the colon.
            var teamAScoreLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            teamAScoreLabel.SetBinding(Label.TextProperty, "TeamAScore");
            Grid.SetColumn(teamAScoreLabel, 1);
            Grid.SetRowSpan(teamAScoreLabel, 2);
            grid.Children.Add(teamAScoreLabel);

            var separatorLabel = new Label
            {
                Text = ":",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(separatorLabel, 2);
            Grid.SetRowSpan(separatorLabel, 2);
            grid.Children.Add(separatorLabel);

            var teamBScoreLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center
            };
            teamBScoreLabel.SetBinding(Label.TextProperty, "TeamBScore");
            Grid.SetColumn(teamBScoreLabel, 3);
            Grid.SetRowSpan(teamBScoreLabel, 2);
            grid.Children.Add(teamBScoreLabel);

            var teamBPlayerLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            teamBPlayerLabel.SetBinding(Label.TextProperty, "PlayerDisplayName");
            Grid.SetColumn(teamBPlayerLabel, 4);
            teamBPlayerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTeamAGoal", converter: new InvertedBoolConverter()));
            grid.Children.Add(teamBPlayerLabel);

            var teamBInfo = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Spacing = 8
            };
            Grid.SetRow(teamBInfo, 1);
            Grid.SetColumn(teamBInfo, 4);
            teamBInfo.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTeamAGoal", converter: new InvertedBoolConverter()));
            // This order mirrors team A's, so the elapsed time stays at the outer edge of the row.
            teamBInfo.Children.Add(CreatePositionIcon("\uF4B8", false));
            teamBInfo.Children.Add(CreatePositionIcon("\uF77F", true));
            teamBInfo.Children.Add(CreateElapsedTimeLabel());
            grid.Children.Add(teamBInfo);

            // The wrapper's background is the DefaultText colour, and its one-unit bottom padding
            // extends that background one unit below the grid.
            return new ContentView
            {
                BackgroundColor = GetResourceColor("DefaultText"),
                Padding = new Thickness(0, 0, 0, 1),
                Content = grid
            };
        });
    }

    private static Label CreateElapsedTimeLabel()
    {
        var label = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        // The colon must be escaped in a TimeSpan custom format. mm is the minutes component, so
        // 125 seconds shows 02:05 and 65 minutes 3 seconds shows 05:03.
        label.SetBinding(Label.TextProperty, new Binding("ElapsedTimeSpan", stringFormat: "{0:mm\\:ss}"));
        return label;
    }

    /// <summary>
    /// When showWhenNotOffense is false the icon shows while IsOffense is true, and otherwise while
    /// it is false, so each pair of calls leaves one icon visible per goal.
    /// </summary>
    private Image CreatePositionIcon(string glyph, bool showWhenNotOffense)
    {
        var image = new Image
        {
            VerticalOptions = LayoutOptions.Center,
            Source = new FontImageSource
            {
                FontFamily = "maticons",
                Glyph = glyph,
                Size = 12,
                Color = GetResourceColor("DefaultText")
            }
        };
        if (showWhenNotOffense)
            image.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOffense", converter: new InvertedBoolConverter()));
        else
            image.SetBinding(VisualElement.IsVisibleProperty, "IsOffense");
        return image;
    }

    private Color GetResourceColor(string key)
    {
        // The page's own resources take precedence over the application's. A key found in neither
        // returns null, and a value that is not a Color makes the cast throw.
        if (Resources.TryGetValue(key, out var value))
            return (Color)value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return (Color)value;
        return null;
    }
}
