/*
 * Builds the match-selection popup in code, with static helpers producing the team labels, colored
 * player tiles and swap buttons that fill the teams grid and the saved-match grid. Panels are
 * shown and hidden by bindings on SendInvitation, SavedMatchExists and MatchDecided. The two
 * player lists get their item templates from loader objects whose root points back at this popup.
 * Colors and the frame style come from application resources through FindResource.
 */
using System;
using System.ComponentModel;

using CommunityToolkit.Maui.Converters;
using RalbeVik.Converters;
using CommunityToolkit.Maui.Views;

using Norlatia.Localization;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace RalbeVik.Views
{
    public partial class PlayMatchSelectionPopup : Popup
    {
        /// <summary>
        /// Builds the whole popup in code. The invitation panel, selection panel, new-match view
        /// and saved-match view are all created up front and shown or hidden through bindings, so
        /// they must stay mutually exclusive via SendInvitation, SavedMatchExists and MatchDecided.
        /// </summary>
        private void InitializeComponent()
        {
            CanBeDismissedByTappingOutsideOfPopup = false;

            var mainLayout = new VerticalStackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                WidthRequest = 300,
                MinimumHeightRequest = 450
            };
            var scrollView = new ScrollView { Padding = new Thickness(10) };

            // Invitation switch
            var invitationToggleLayout = new HorizontalStackLayout();
            invitationToggleLayout.SetBinding(VisualElement.IsVisibleProperty, "SavedMatchExists", converter: new InvertedBoolConverter());
            invitationToggleLayout.Children.Add(new Label { Text = AppLocalization.SendInvitation, VerticalOptions = LayoutOptions.Center });
            var sendInvitationSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
            sendInvitationSwitch.SetBinding(Switch.IsToggledProperty, "SendInvitation");
            invitationToggleLayout.Children.Add(sendInvitationSwitch);
            mainLayout.Children.Add(invitationToggleLayout);

            // Invitation
            var invitationLayout = new VerticalStackLayout { Spacing = 10 };
            invitationLayout.SetBinding(VisualElement.IsVisibleProperty, "SendInvitation");
            var invitationEntry = new Entry();
            invitationEntry.SetBinding(Entry.TextProperty, "InvitationText");
            invitationLayout.Children.Add(invitationEntry);
            var invitationSearchBar = new SearchBar { Placeholder = AppLocalization.Filter };
            invitationSearchBar.TextChanged += InvitationFilterChanged;
            invitationLayout.Children.Add(invitationSearchBar);
            var invitationFrame = new Frame { Margin = new Thickness(5, 5), Style = (Style)FindResource("FrameShadow") };
            var invitationCollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0, 0, 0, 0),
                MaximumHeightRequest = 400
            };
            invitationCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "InvitationFilteredPlayers");
            var invitationTemplate = new DataTemplate();
            var invitationTemplateLoader = new InvitationPlayersTemplateLoader
            {
                parentValues = new object[] { invitationTemplate, invitationCollectionView, invitationFrame, invitationLayout, mainLayout, scrollView, this },
                root = this
            };
            invitationTemplate.LoadTemplate = invitationTemplateLoader.LoadDataTemplate;
            invitationCollectionView.ItemTemplate = invitationTemplate;
            invitationFrame.Content = invitationCollectionView;
            invitationLayout.Children.Add(invitationFrame);
            var sendButton = new Button { Text = AppLocalization.Send };
            sendButton.Clicked += SendInvitation_Clicked;
            invitationLayout.Children.Add(sendButton);
            mainLayout.Children.Add(invitationLayout);

            // Match selection
            var selectionLayout = new VerticalStackLayout();
            selectionLayout.SetBinding(VisualElement.IsVisibleProperty, "SendInvitation", converter: new InvertedBoolConverter());
            var filterSearchBar = new SearchBar { Placeholder = AppLocalization.Filter };
            filterSearchBar.TextChanged += FilterChanged;
            selectionLayout.Children.Add(filterSearchBar);

            // New match
            var newMatchView = new ContentView { Padding = new Thickness(0) };
            newMatchView.SetBinding(VisualElement.IsVisibleProperty, "SavedMatchExists", converter: new InvertedBoolConverter());
            var newMatchLayout = new VerticalStackLayout { Spacing = 20, WidthRequest = 300 };

            var playersFrame = new Frame { Margin = new Thickness(5, 5), Style = (Style)FindResource("FrameShadow") };
            playersFrame.SetBinding(VisualElement.IsVisibleProperty, "MatchDecided", converter: new InvertedBoolConverter());
            var playersCollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0, 0, 0, 0),
                MaximumHeightRequest = 400
            };
            playersCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "FilteredPlayers");
            var playersTemplate = new DataTemplate();
            var playersTemplateLoader = new PlayersTemplateLoader
            {
                parentValues = new object[] { playersTemplate, playersCollectionView, playersFrame, newMatchLayout, newMatchView, selectionLayout, mainLayout, scrollView, this },
                root = this
            };
            playersTemplate.LoadTemplate = playersTemplateLoader.LoadDataTemplate;
            playersCollectionView.ItemTemplate = playersTemplate;
            playersFrame.Content = playersCollectionView;
            newMatchLayout.Children.Add(playersFrame);

            var teamsFrame = new Frame { Margin = new Thickness(5, 5), Style = (Style)FindResource("FrameShadow") };
            teamsFrame.SetBinding(VisualElement.IsVisibleProperty, "MatchDecided");
            var teamsGrid = new Grid
            {
                RowDefinitions = { new RowDefinition(40), new RowDefinition(50), new RowDefinition(40), new RowDefinition(50) },
                ColumnDefinitions = { new ColumnDefinition(100), new ColumnDefinition(), new ColumnDefinition(100) }
            };
            teamsGrid.Children.Add(CreateTeamLabel(AppLocalization.TeamA, 0));
            teamsGrid.Children.Add(CreatePlayerTile(0, 1, "Primary", "\uF4B8", "Match.TeamA[0].DisplayName"));
            teamsGrid.Children.Add(CreatePlayerTile(2, 1, "Secondary", "\uF77F", "Match.TeamA[1].DisplayName"));
            teamsGrid.Children.Add(CreateTeamLabel(AppLocalization.TeamB, 2));
            teamsGrid.Children.Add(CreatePlayerTile(0, 3, "Secondary", "\uF77F", "Match.TeamB[1].DisplayName"));
            teamsGrid.Children.Add(CreatePlayerTile(2, 3, "Primary", "\uF4B8", "Match.TeamB[0].DisplayName"));
            teamsGrid.Children.Add(CreateSwapButton(1, SwapTeamA_Clicked));
            teamsGrid.Children.Add(CreateSwapButton(3, SwapTeamB_Clicked));
            teamsFrame.Content = teamsGrid;
            newMatchLayout.Children.Add(teamsFrame);

            var newMatchButtons = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Spacing = 20 };
            var cancelButton = new Button
            {
                Text = AppLocalization.Cancel,
                TextColor = Colors.Black,
                BackgroundColor = (Color)FindResource("Gray200")
            };
            cancelButton.Clicked += Cancel_Clicked;
            newMatchButtons.Children.Add(cancelButton);
            var continueButton = new Button { Text = AppLocalization.Continue };
            continueButton.Clicked += Continue_Clicked;
            continueButton.SetBinding(VisualElement.IsEnabledProperty, "AllPlayersSelected");
            continueButton.SetBinding(VisualElement.IsVisibleProperty, "MatchDecided", converter: new InvertedBoolConverter());
            newMatchButtons.Children.Add(continueButton);
            var playButton = new Button { Text = AppLocalization.Play };
            playButton.Clicked += Play_Clicked;
            playButton.SetBinding(VisualElement.IsEnabledProperty, "AllPlayersSelected");
            playButton.SetBinding(VisualElement.IsVisibleProperty, "MatchDecided");
            newMatchButtons.Children.Add(playButton);
            newMatchLayout.Children.Add(newMatchButtons);

            newMatchView.Content = newMatchLayout;
            selectionLayout.Children.Add(newMatchView);

            // Saved match
            var savedMatchView = new ContentView { Padding = new Thickness(0) };
            savedMatchView.SetBinding(VisualElement.IsVisibleProperty, "SavedMatchExists");
            var savedMatchLayout = new VerticalStackLayout { Spacing = 20 };
            savedMatchLayout.Children.Add(new Label
            {
                Text = AppLocalization.ResumeSavedMatch,
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label))
            });

            var savedMatchFrame = new Frame { Margin = new Thickness(5, 5), Style = (Style)FindResource("FrameShadow") };
            var savedMatchGrid = new Grid
            {
                RowDefinitions = { new RowDefinition(40), new RowDefinition(40), new RowDefinition(50), new RowDefinition(40), new RowDefinition(50) },
                ColumnDefinitions = { new ColumnDefinition(100), new ColumnDefinition(), new ColumnDefinition(100) }
            };
            var setsPlayedLayout = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Spacing = 20 };
            Grid.SetColumnSpan(setsPlayedLayout, 3);
            setsPlayedLayout.Children.Add(new Label { Text = AppLocalization.SetsPlayed });
            var setCountLabel = new Label();
            setCountLabel.SetBinding(Label.TextProperty, "Match.SetCount");
            setsPlayedLayout.Children.Add(setCountLabel);
            savedMatchGrid.Children.Add(setsPlayedLayout);
            savedMatchGrid.Children.Add(CreateTeamLabel(AppLocalization.TeamA, 1));
            savedMatchGrid.Children.Add(CreatePlayerTile(0, 2, "Primary", "\uF4B8", "Match.TeamA[0].DisplayName"));
            savedMatchGrid.Children.Add(CreatePlayerTile(2, 2, "Secondary", "\uF77F", "Match.TeamA[1].DisplayName"));
            savedMatchGrid.Children.Add(CreateTeamLabel(AppLocalization.TeamB, 3));
            savedMatchGrid.Children.Add(CreatePlayerTile(0, 4, "Secondary", "\uF77F", "Match.TeamB[1].DisplayName"));
            savedMatchGrid.Children.Add(CreatePlayerTile(2, 4, "Primary", "\uF4B8", "Match.TeamB[0].DisplayName"));
            savedMatchFrame.Content = savedMatchGrid;
            savedMatchLayout.Children.Add(savedMatchFrame);

            var savedMatchButtons = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, Spacing = 20 };
            var cancelResumeButton = new Button
            {
                Text = AppLocalization.CancelResume,
                BackgroundColor = (Color)FindResource("Gray500")
            };
            cancelResumeButton.Clicked += CancelResume_Clicked;
            savedMatchButtons.Children.Add(cancelResumeButton);
            var resumeButton = new Button { Text = AppLocalization.Resume };
            resumeButton.Clicked += PlayResume_Clicked;
            savedMatchButtons.Children.Add(resumeButton);
            savedMatchLayout.Children.Add(savedMatchButtons);

            savedMatchView.Content = savedMatchLayout;
            selectionLayout.Children.Add(savedMatchView);

            mainLayout.Children.Add(selectionLayout);

            CollectionViewPlayersInvitation = invitationCollectionView;
            CollectionViewPlayers = playersCollectionView;

            scrollView.Content = mainLayout;
            Content = scrollView;
        }

        /// <summary>
        /// Throws if the key is missing from the application resources, so every key used here must
        /// be defined there.
        /// </summary>
        private static object FindResource(string key) => Application.Current.Resources[key];

        /// <summary>
        /// Spans all three columns, so the team name is centered above the row that holds both
        /// tiles and the swap button; rows 0 and 2 are used in the teams grid, and rows 1 and 3 in
        /// the saved-match grid.
        /// </summary>
        private static Label CreateTeamLabel(string text, int row)
        {
            var label = new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumnSpan(label, 3);
            return label;
        }

        /// <summary>
        /// Team B tiles are placed mirrored: index 1 sits in column 0 and index 0 in column 2, so
        /// each team's Primary tile faces the other across the grid.
        /// </summary>
        private static Grid CreatePlayerTile(int column, int row, string colorKey, string glyph, string displayNamePath)
        {
            // The background comes from the resource named by colorKey, and the cast throws if
            // that resource is not a Color. The 100-unit column matches the parent grids' 100-unit
            // outer columns, and the 46-unit row fits inside their 50-unit rows.
            var tile = new Grid
            {
                BackgroundColor = (Color)FindResource(colorKey),
                RowDefinitions = { new RowDefinition(46) },
                ColumnDefinitions = { new ColumnDefinition(100) }
            };
            // Column and row only take effect once the tile is added to a parent Grid.
            Grid.SetColumn(tile, column);
            Grid.SetRow(tile, row);

            // Added before the name label, so the faint glyph is drawn underneath the name.
            tile.Children.Add(new Image
            {
                Opacity = 0.3,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = new FontImageSource
                {
                    FontFamily = "maticons",
                    Glyph = glyph,
                    Size = 44,
                    Color = Colors.White
                }
            });

            var nameLabel = new Label
            {
                TextColor = Colors.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The tile sets no BindingContext and takes the popup's, so an indexed path such as
            // "Match.TeamB[1].DisplayName" picks that player from the match's team list.
            nameLabel.SetBinding(Label.TextProperty, displayNamePath);
            tile.Children.Add(nameLabel);

            return tile;
        }

        /// <summary>
        /// The row is 1 or 3, the same row as the team's tiles, so the button sits between them.
        /// </summary>
        private static ImageButton CreateSwapButton(int row, EventHandler clicked)
        {
            var button = new ImageButton
            {
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = new FontImageSource
                {
                    FontFamily = "maticons",
                    Glyph = "ﮩ",
                    Size = Device.GetNamedSize(NamedSize.Small, typeof(FontImageSource)),
                    Color = (Color)FindResource("Primary")
                }
            };
            // Swap buttons always sit in the middle column, between a team's two tiles.
            Grid.SetColumn(button, 1);
            Grid.SetRow(button, row);
            button.Clicked += clicked;
            return button;
        }
    }
}
