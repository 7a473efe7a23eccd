/*
 * Builds the match detail page in code, with no markup. InitializeComponent puts a scrolling stack
 * of a tab strip and three sections above a fixed five-column bottom menu, calling the three
 * helpers for repeated pieces. The tab highlights and the sections' visibility bind to the same
 * IsDetailsVisible, IsCommentsVisible and IsTrophiesVisible flags. Other bindings resolve against
 * the page's binding context through paths such as Match.Sets. Every style, color and gradient
 * lookup goes through FindResource, so each key must exist in page or application resources while
 * the page is built.
 */
#pragma warning disable 1591

using CommunityToolkit.Maui.Converters;
using Norlatia.Localization;
using RalbeVik.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace RalbeVik.Views {
    
    
    public partial class MatchDetailView : RalbeVik.Views.BasePage {

        /// <summary>
        /// Builds the page in code: row 0 scrolls the content and row 1 is a fixed 50-unit bottom
        /// menu. The menu's ZIndex of 1 keeps it, and the add button lifted 20 units above it,
        /// drawn over the scroll view, which is added later.
        /// </summary>
        private void InitializeComponent() {
            Title = AppLocalization.MatchDetail;

            var rootGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)),
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(50)))
            };

            // Bottom menu
            var menuGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                Padding = new Thickness(0, 5),
                Style = (Style)FindResource("GridMenu"),
                ZIndex = 1
            };
            Grid.SetRow(menuGrid, 1);

            menuGrid.Children.Add(CreateMenuItem(0, "\uF572", "DefaultText", AppLocalization.Dashboard, DashboardClicked));
            menuGrid.Children.Add(CreateMenuItem(1, "\uF128", "Secondary", AppLocalization.Stats, StatsClicked));

            var addMatchIcon = new FontImageSource {
                FontFamily = "maticons",
                Glyph = "\uF415",
                Size = 40,
                Color = (Color)FindResource("White")
            };
            var addMatchStack = new VerticalStackLayout {
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center
            };
            addMatchStack.Children.Add(new Image { WidthRequest = 20, HeightRequest = 20, Source = addMatchIcon });

            var addMatchBorder = new Border {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)FindResource("DefaultText"),
                Stroke = (Color)FindResource("Primary"),
                WidthRequest = 42,
                HeightRequest = 42,
                Margin = new Thickness(0, -20, 0, 0),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(21) },
                Background = new LinearGradientBrush {
                    EndPoint = new Point(1, 0),
                    GradientStops = {
                        new GradientStop((Color)FindResource("Primary"), 0.1f),
                        new GradientStop((Color)FindResource("Secondary"), 1f)
                    }
                },
                Content = addMatchStack
            };
            Grid.SetColumn(addMatchBorder, 2);
            var addMatchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addMatchTap.Tapped += AddMatchClicked;
            addMatchBorder.GestureRecognizers.Add(addMatchTap);
            menuGrid.Children.Add(addMatchBorder);

            menuGrid.Children.Add(CreateMenuItem(3, "\uF538", "DefaultText", AppLocalization.Trophies, TrophiesClicked));
            menuGrid.Children.Add(CreateMenuItem(4, "\uF09C", "DefaultText", AppLocalization.Notifications, NotificationsClicked));

            var notificationsBadge = CreateCountBadge("NotificationsCount", new LongToBoolConverter(), 4, new Thickness(0, 0, 18, 28));
            notificationsBadge.HorizontalOptions = LayoutOptions.End;
            menuGrid.Children.Add(notificationsBadge);

            rootGrid.Children.Add(menuGrid);

            // Page content
            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);
            var contentStack = new VerticalStackLayout { Spacing = 10 };

            // Tabs
            var tabsBorder = new Border {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15),
                Style = (Style)FindResource("Tabs"),
                MaximumHeightRequest = 50
            };
            var tabsStack = new HorizontalStackLayout { Spacing = 0 };
            tabsStack.Children.Add(CreateTab("Match details", "IsDetailsVisible", ShowDetails));
            tabsStack.Children.Add(CreateTab("Comments", "IsCommentsVisible", ShowComments));
            tabsStack.Children.Add(CreateTab("Achievements", "IsTrophiesVisible", ShowAchievements));
            tabsBorder.Content = tabsStack;
            contentStack.Children.Add(tabsBorder);

            // Match details
            var detailsStack = new VerticalStackLayout();
            detailsStack.SetBinding(VisualElement.IsVisibleProperty, "IsDetailsVisible");

            var matchFrame = new Frame {
                Margin = new Thickness(5, 5),
                Style = (Style)FindResource("FrameShadow"),
                MaximumHeightRequest = 150
            };

            var matchGrid = new Grid {
                Margin = new Thickness(0),
                RowDefinitions = {
                    new RowDefinition(new GridLength(20)),
                    new RowDefinition(new GridLength(20)),
                    new RowDefinition(new GridLength(40)),
                    new RowDefinition(new GridLength(20)),
                    new RowDefinition()
                },
                ColumnDefinitions = {
                    new ColumnDefinition(new GridLength(135)),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(135))
                }
            };

            var dateLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("Match.CreatedAt", converter: new DateTimeToLocalConverter(), stringFormat: "{0:ddd dd. MMM. yyyy}"));
            Grid.SetRow(dateLabel, 0);
            Grid.SetColumnSpan(dateLabel, 5);
            matchGrid.Children.Add(dateLabel);

            var playingTimeLabel = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            playingTimeLabel.SetBinding(Label.TextProperty, "Match.PlayingTime");
            Grid.SetRow(playingTimeLabel, 1);
            Grid.SetColumn(playingTimeLabel, 0);
            Grid.SetColumnSpan(playingTimeLabel, 5);
            matchGrid.Children.Add(playingTimeLabel);

            var teamAPlayers = new CollectionView {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0, 0, 10, 0),
                ItemTemplate = new DataTemplate(LoadTeamAPlayerTemplate)
            };
            teamAPlayers.SetBinding(ItemsView.ItemsSourceProperty, "Match.TeamAPlayers");
            Grid.SetRow(teamAPlayers, 2);
            Grid.SetColumn(teamAPlayers, 0);
            matchGrid.Children.Add(teamAPlayers);

            var teamBPlayers = new CollectionView {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(10, 0, 0, 0),
                ItemTemplate = new DataTemplate(LoadTeamBPlayerTemplate)
            };
            teamBPlayers.SetBinding(ItemsView.ItemsSourceProperty, "Match.TeamBPlayers");
            Grid.SetRow(teamBPlayers, 2);
            Grid.SetColumn(teamBPlayers, 4);
            matchGrid.Children.Add(teamBPlayers);

            var teamAScore = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            teamAScore.SetBinding(Label.TextProperty, "Match.TeamAScore");
            teamAScore.SetBinding(Label.TextColorProperty, new Binding("Match.TeamAWon", converter: new BoolToPrimarySecondaryColorConverter()));
            Grid.SetColumn(teamAScore, 1);
            Grid.SetRow(teamAScore, 2);
            matchGrid.Children.Add(teamAScore);

            var teamBScore = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            teamBScore.SetBinding(Label.TextProperty, "Match.TeamBScore");
            teamBScore.SetBinding(Label.TextColorProperty, new Binding("Match.TeamBWon", converter: new BoolToPrimarySecondaryColorConverter()));
            Grid.SetColumn(teamBScore, 3);
            Grid.SetRow(teamBScore, 2);
            matchGrid.Children.Add(teamBScore);

            var scoreSeparator = new Label {
                Text = ":",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(scoreSeparator, 2);
            Grid.SetRow(scoreSeparator, 2);
            matchGrid.Children.Add(scoreSeparator);

            var setsView = new CollectionView {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                ItemTemplate = new DataTemplate(LoadSetTemplate)
            };
            setsView.SetBinding(ItemsView.ItemsSourceProperty, "Match.Sets");
            Grid.SetColumnSpan(setsView, 5);
            Grid.SetRow(setsView, 3);
            matchGrid.Children.Add(setsView);

            var thumbsGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(40)), new ColumnDefinition(new GridLength(40))),
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(new GridLength(30))),
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetColumnSpan(thumbsGrid, 5);
            Grid.SetRow(thumbsGrid, 4);

            var thumbsUpButton = new ImageButton {
                HeightRequest = 20,
                Source = new FontImageSource {
                    FontFamily = "maticons",
                    Glyph = "\uF513",
                    Size = Device.GetNamedSize(NamedSize.Micro, typeof(FontImageSource)),
                    Color = (Color)FindResource("Gray500")
                }
            };
            Grid.SetColumn(thumbsUpButton, 0);
            thumbsUpButton.Clicked += ThumbsUp_Clicked;
            thumbsGrid.Children.Add(thumbsUpButton);

            var thumbsDownButton = new ImageButton {
                HeightRequest = 20,
                Source = new FontImageSource {
                    FontFamily = "maticons",
                    Glyph = "\uF511",
                    Size = Device.GetNamedSize(NamedSize.Micro, typeof(FontImageSource)),
                    Color = (Color)FindResource("Gray500")
                }
            };
            Grid.SetColumn(thumbsDownButton, 1);
            thumbsDownButton.Clicked += ThumbsDown_Clicked;
            thumbsGrid.Children.Add(thumbsDownButton);

            thumbsGrid.Children.Add(CreateCountBadge("Match.ThumbUpCount", new IntToBoolConverter(), 0, new Thickness(20, 0, 0, 24)));
            thumbsGrid.Children.Add(CreateCountBadge("Match.ThumbDownCount", new IntToBoolConverter(), 1, new Thickness(20, 0, 0, 24)));

            matchGrid.Children.Add(thumbsGrid);
            matchFrame.Content = matchGrid;
            detailsStack.Children.Add(matchFrame);

            var setDetailsView = new CollectionView {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(LoadSetDetailTemplate)
            };
            setDetailsView.SetBinding(ItemsView.ItemsSourceProperty, "Match.Sets");
            detailsStack.Children.Add(setDetailsView);
            contentStack.Children.Add(detailsStack);

            // Comments
            var commentsStack = new VerticalStackLayout();
            commentsStack.SetBinding(VisualElement.IsVisibleProperty, "IsCommentsVisible");

            var commentsView = new CollectionView {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(LoadCommentTemplate)
            };
            commentsView.SetBinding(ItemsView.ItemsSourceProperty, "Match.Comments");
            commentsStack.Children.Add(commentsView);

            var commentFrame = new Frame {
                Margin = new Thickness(5, 5),
                Style = (Style)FindResource("FrameShadow")
            };
            var commentInputStack = new VerticalStackLayout { Spacing = 10 };
            var commentEditor = new Editor {
                AutoSize = EditorAutoSizeOption.TextChanges,
                MinimumHeightRequest = 50,
                Placeholder = AppLocalization.Comment
            };
            commentEditor.SetBinding(Editor.TextProperty, "Text");
            commentInputStack.Children.Add(commentEditor);

            var sendStack = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.EndAndExpand };
            var sendButton = new Button {
                Text = AppLocalization.Send,
                HorizontalOptions = LayoutOptions.End
            };
            sendButton.Clicked += SendComment_Clicked;
            sendStack.Children.Add(sendButton);
            commentInputStack.Children.Add(sendStack);
            commentFrame.Content = commentInputStack;
            commentsStack.Children.Add(commentFrame);
            contentStack.Children.Add(commentsStack);

            // Trophies
            var trophiesStack = new VerticalStackLayout();
            trophiesStack.SetBinding(VisualElement.IsVisibleProperty, "IsTrophiesVisible");

            var trophiesFrame = new Frame {
                Margin = new Thickness(5, 5),
                Style = (Style)FindResource("FrameShadow")
            };
            CollectionViewTrophies = new CollectionView {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0, 0, 0, 0),
                MaximumHeightRequest = 450,
                ItemTemplate = new DataTemplate(LoadTrophyTemplate)
            };
            CollectionViewTrophies.SetBinding(ItemsView.ItemsSourceProperty, "Match.Achievements");
            trophiesFrame.Content = CollectionViewTrophies;
            trophiesStack.Children.Add(trophiesFrame);
            contentStack.Children.Add(trophiesStack);

            scrollView.Content = contentStack;
            rootGrid.Children.Add(scrollView);

            Content = rootGrid;
        }

        /// <summary>
        /// The column is an index into the five-column bottom menu grid, so it must be between 0
        /// and 4.
        /// </summary>
        private ContentView CreateMenuItem(int column, string glyph, string colorKey, string text, System.EventHandler<TappedEventArgs> tapped) {
            var item = new ContentView();
            // This only records the column. It takes effect once the caller adds the item to the
            // menu grid.
            Grid.SetColumn(item, column);

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            // The whole cell, icon and label alike, is the tap target, because the recognizer sits
            // on the outer ContentView.
            item.GestureRecognizers.Add(tap);

            var stack = new VerticalStackLayout {
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 2
            };

            var icon = new FontImageSource {
                FontFamily = "maticons",
                Glyph = glyph,
                Size = 40
            };
            // The same color is passed for light and dark, so a theme change leaves the icon color
            // unchanged.
            icon.SetAppThemeColor(FontImageSource.ColorProperty, (Color)FindResource(colorKey), (Color)FindResource(colorKey));
            // The glyph is drawn at size 40 but shown in a 20 by 20 image, so it is scaled down to
            // fit.
            stack.Children.Add(new Image { WidthRequest = 20, HeightRequest = 20, Source = icon });

            // Every menu item gets the inactive text style. Nothing here marks any item as the
            // current one.
            stack.Children.Add(new Label {
                Text = text,
                FontSize = 12,
                Style = (Style)FindResource("GridMenuTextInactiveColor"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });

            item.Content = stack;
            return item;
        }

        /// <summary>
        /// The column refers to whichever grid the caller adds the badge to.
        /// </summary>
        private ContentView CreateCountBadge(string countPath, IValueConverter visibilityConverter, int column, Thickness margin) {
            var badge = new ContentView {
                BackgroundColor = Colors.Transparent,
                Margin = margin,
                WidthRequest = 20,
                HeightRequest = 20,
                Padding = new Thickness(0)
            };
            // Visibility and text share one path, so the converter alone decides when the count
            // badge shows.
            badge.SetBinding(VisualElement.IsVisibleProperty, new Binding(countPath, converter: visibilityConverter));
            // The badge overlaps the icon in the same cell, and the margin pushes it toward a
            // corner.
            Grid.SetColumn(badge, column);

            var countLabel = new Label {
                TextColor = Colors.White,
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The text binding has no converter, so the raw count is shown as it stands.
            countLabel.SetBinding(Label.TextProperty, countPath);

            // The outer view is transparent, so this frame supplies the Primary-colored rounded
            // background behind the number.
            badge.Content = new Frame {
                BackgroundColor = (Color)FindResource("Primary"),
                CornerRadius = 20,
                Padding = new Thickness(0),
                Content = countLabel
            };
            return badge;
        }

        /// <summary>
        /// Tapping only calls the given handler. The tab never sets its own flag, so its look
        /// changes only when the bound property changes.
        /// </summary>
        private ContentView CreateTab(string text, string visibilityPath, System.EventHandler<TappedEventArgs> tapped) {
            var tab = new ContentView { Padding = new Thickness(15, 8, 15, 8) };
            // The tab's highlight follows the same flag that shows its section, so the active tab
            // and visible section stay in step.
            tab.SetBinding(VisualElement.BackgroundColorProperty, new Binding(visibilityPath, converter: new BoolToPrimaryTransparentColorConverter()));

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            tab.GestureRecognizers.Add(tap);

            var label = new Label { Text = text };
            // The text color follows the same flag, so the label changes together with the
            // background.
            label.SetBinding(Label.TextColorProperty, new Binding(visibilityPath, converter: new BoolToWhiteDefaultTextColorConverter()));
            tab.Content = label;
            return tab;
        }

        /// <summary>
        /// Page resources take precedence over application resources. A key found in neither makes
        /// the application dictionary indexer throw.
        /// </summary>
        private object FindResource(string key) {
            if (Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
