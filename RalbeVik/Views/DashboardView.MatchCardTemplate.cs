/*
 * Builds, in code rather than XAML, the card that shows one match on the dashboard. Each card
 * shows the date, the playing time, both teams' players and scores, a horizontal strip of sets,
 * and a row of action buttons with count badges. Every binding path is relative, so it resolves
 * against whatever match object becomes the card's BindingContext. Taps and button clicks go
 * straight to handlers on the owning DashboardView, so `root` has to be assigned before any card
 * is built.
 */
using System;
using RalbeVik.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace RalbeVik.Views;

public partial class DashboardView : BasePage
{
	/// <summary>
	/// Template loader whose LoadDataTemplate produces a fresh control tree and a fresh set of
	/// event subscriptions on every call.
	/// </summary>
	private sealed class MatchCardTemplate
	{
		internal object[] parentValues;
		/// <summary>
		/// Owning page; its handlers are subscribed inside LoadDataTemplate, so it must be set
		/// before that method runs or the handler lookups fail.
		/// </summary>
		internal DashboardView root;

		public MatchCardTemplate()
		{
		}

		/// <summary>
		/// Builds and returns a Frame that wraps a five-row, five-column grid, then places every
		/// label, nested grid, list and button in that grid.
		/// </summary>
		internal object LoadDataTemplate()
		{
			Frame matchFrame = new Frame();
			Grid matchGrid = new Grid();

			// The cast needs the "FrameShadow" application resource to be a Style.
			matchFrame.Style = (Style)Application.Current.Resources["FrameShadow"];
			matchFrame.Margin = new Thickness(5, 5);
			matchGrid.Margin = new Thickness(0);

			// The recognizer sits on the grid, so a single tap anywhere on the card's content
			// raises root.MatchTapped.
			TapGestureRecognizer matchTap = new TapGestureRecognizer();
			matchTap.NumberOfTapsRequired = 1;
			matchTap.Tapped += root.MatchTapped;
			matchGrid.GestureRecognizers.Add(matchTap);

			// Rows 0 and 1 (20 high) hold the date and playing time, row 2 (40) holds the players
			// and scores, row 3 (20) holds the sets, and row 4 takes the rest for the actions.
			matchGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			matchGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			matchGrid.RowDefinitions.Add(new RowDefinition(new GridLength(40)));
			matchGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			matchGrid.RowDefinitions.Add(new RowDefinition());
			// The two outer 135-wide columns hold the player names, and the middle space splits
			// 2:1:2 for score, separator and score; at width 435 the remaining 165 becomes 66, 33
			// and 66.
			matchGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(135)));
			matchGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(2, GridUnitType.Star)));
			matchGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			matchGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(2, GridUnitType.Star)));
			matchGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(135)));

			Label dateLabel = new Label();
			// The converter runs before the format string, which then shows the abbreviated
			// weekday, two-digit day, abbreviated month and four-digit year.
			dateLabel.SetBinding(Label.TextProperty, new Binding("CreatedAt", converter: new DateTimeToLocalConverter(), stringFormat: "{0:ddd dd. MMM. yyyy}"));
			dateLabel.FontAttributes = FontAttributes.Bold;
			dateLabel.FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label));
			Grid.SetRow(dateLabel, 0);
			// With no column set the label starts at column 0, so spanning 5 centers it across the
			// whole card.
			Grid.SetColumnSpan(dateLabel, 5);
			dateLabel.HorizontalTextAlignment = TextAlignment.Center;
			matchGrid.Children.Add(dateLabel);

			Label playingTimeLabel = new Label();
			playingTimeLabel.SetBinding(Label.TextProperty, new Binding("PlayingTime"));
			playingTimeLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
			Grid.SetRow(playingTimeLabel, 1);
			Grid.SetColumn(playingTimeLabel, 0);
			Grid.SetColumnSpan(playingTimeLabel, 5);
			playingTimeLabel.HorizontalTextAlignment = TextAlignment.Center;
			matchGrid.Children.Add(playingTimeLabel);

			// Team A's names sit in the left column, in two 20-high rows that together fill the
			// 40-high score row; they are end-aligned so they hug the score.
			Grid teamAGrid = new Grid();
			Grid.SetRow(teamAGrid, 2);
			Grid.SetColumn(teamAGrid, 0);
			teamAGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			teamAGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			teamAGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			// Indexer paths bind the first and second player, one per inner row.
			teamAGrid.Children.Add(CreatePlayerLabel("TeamAPlayers[0].DisplayName", TextAlignment.End, LayoutOptions.EndAndExpand, 0));
			teamAGrid.Children.Add(CreatePlayerLabel("TeamAPlayers[1].DisplayName", TextAlignment.End, LayoutOptions.EndAndExpand, 1));
			matchGrid.Children.Add(teamAGrid);

			// Mirror of team A in column 4, start-aligned so the names hug team B's score.
			Grid teamBGrid = new Grid();
			Grid.SetRow(teamBGrid, 2);
			Grid.SetColumn(teamBGrid, 4);
			teamBGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			teamBGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			teamBGrid.RowDefinitions.Add(new RowDefinition(new GridLength(20)));
			teamBGrid.Children.Add(CreatePlayerLabel("TeamBPlayers[0].DisplayName", TextAlignment.Start, LayoutOptions.StartAndExpand, 0));
			teamBGrid.Children.Add(CreatePlayerLabel("TeamBPlayers[1].DisplayName", TextAlignment.Start, LayoutOptions.StartAndExpand, 1));
			matchGrid.Children.Add(teamBGrid);

			Label teamAScoreLabel = new Label();
			teamAScoreLabel.SetBinding(Label.TextProperty, new Binding("TeamAScore"));
			teamAScoreLabel.FontAttributes = FontAttributes.Bold;
			// The text color follows TeamAWon through the converter, which sets the winning side
			// apart; each score label gets its own converter instance.
			teamAScoreLabel.SetBinding(Label.TextColorProperty, new Binding("TeamAWon", converter: new BoolToPrimarySecondaryColorConverter()));
			teamAScoreLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
			Grid.SetColumn(teamAScoreLabel, 1);
			Grid.SetRow(teamAScoreLabel, 2);
			teamAScoreLabel.HorizontalTextAlignment = TextAlignment.End;
			teamAScoreLabel.VerticalTextAlignment = TextAlignment.Center;
			matchGrid.Children.Add(teamAScoreLabel);

			Label teamBScoreLabel = new Label();
			teamBScoreLabel.SetBinding(Label.TextProperty, new Binding("TeamBScore"));
			teamBScoreLabel.FontAttributes = FontAttributes.Bold;
			teamBScoreLabel.SetBinding(Label.TextColorProperty, new Binding("TeamBWon", converter: new BoolToPrimarySecondaryColorConverter()));
			teamBScoreLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
			// Columns 1 and 3 flank the fixed separator in column 2, with alignments pointing
			// inward so the scores read as "A : B".
			Grid.SetColumn(teamBScoreLabel, 3);
			Grid.SetRow(teamBScoreLabel, 2);
			teamBScoreLabel.HorizontalTextAlignment = TextAlignment.Start;
			teamBScoreLabel.VerticalTextAlignment = TextAlignment.Center;
			matchGrid.Children.Add(teamBScoreLabel);

			Label separatorLabel = new Label();
			separatorLabel.Text = ":";
			separatorLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
			Grid.SetColumn(separatorLabel, 2);
			Grid.SetRow(separatorLabel, 2);
			separatorLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
			separatorLabel.HorizontalTextAlignment = TextAlignment.Center;
			separatorLabel.VerticalTextAlignment = TextAlignment.Center;
			matchGrid.Children.Add(separatorLabel);

			// The sets list fills row 3 across all columns, scrolls horizontally and turns off
			// selection so taps do not mark chips.
			CollectionView setsView = new CollectionView();
			setsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Sets"));
			setsView.SelectionMode = SelectionMode.None;
			setsView.Margin = new Thickness(0);
			setsView.HorizontalOptions = LayoutOptions.Center;
			Grid.SetColumnSpan(setsView, 5);
			Grid.SetRow(setsView, 3);
			setsView.VerticalOptions = LayoutOptions.Start;
			setsView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
			DataTemplate setsTemplate = new DataTemplate();
			// The chip loader gets the same page, and the DataTemplate calls its LoadDataTemplate
			// once for each set item.
			SetChipTemplate setTemplateLoader = new SetChipTemplate();
			setTemplateLoader.root = root;
			setsTemplate.LoadTemplate = setTemplateLoader.LoadDataTemplate;
			setsView.ItemTemplate = setsTemplate;
			matchGrid.Children.Add(setsView);

			// Four 40-wide columns in one 30-high row, 160 wide in total and centered, so each
			// button shares a cell with its badge.
			Grid actionsGrid = new Grid();
			actionsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
			actionsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
			actionsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
			actionsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
			actionsGrid.RowDefinitions.Add(new RowDefinition(new GridLength(30)));
			Grid.SetColumnSpan(actionsGrid, 5);
			Grid.SetRow(actionsGrid, 4);
			actionsGrid.HorizontalOptions = LayoutOptions.Center;
			actionsGrid.Margin = new Thickness(0, 10, 0, 0);

			// The column index pairs each button with the badge added at the same index below; the
			// glyphs come from the "maticons" font.
			actionsGrid.Children.Add(CreateIconButton(0, "\uF513", root.ThumbsUp_Clicked));
			actionsGrid.Children.Add(CreateIconButton(1, "\uF511", root.ThumbsDown_Clicked));
			actionsGrid.Children.Add(CreateIconButton(2, "\uF85E", root.GoToMatchDetail_Clicked));
			actionsGrid.Children.Add(CreateIconButton(3, "\uF53A", root.Trophies_Clicked));

			// The badges are added after the buttons so that, sharing the same cells, they are
			// drawn on top of them.
			actionsGrid.Children.Add(CreateCountBadge("ThumbUpCount", 0));
			actionsGrid.Children.Add(CreateCountBadge("ThumbDownCount", 1));
			actionsGrid.Children.Add(CreateCountBadge("CommentsCount", 2));
			actionsGrid.Children.Add(CreateCountBadge("TrophiesCount", 3));

			matchGrid.Children.Add(actionsGrid);
			matchFrame.Content = matchGrid;
			return matchFrame;
		}

		/// <summary>
		/// No column is set, so the label sits in column 0, the single column of its team grid.
		/// </summary>
		private static Label CreatePlayerLabel(string path, TextAlignment alignment, LayoutOptions horizontalOptions, int row)
		{
			Label playerLabel = new Label();
			playerLabel.SetBinding(Label.TextProperty, new Binding(path));
			playerLabel.HorizontalTextAlignment = alignment;
			playerLabel.HorizontalOptions = horizontalOptions;
			Grid.SetRow(playerLabel, row);
			return playerLabel;
		}

		/// <summary>
		/// Builds a 20-high font-icon button and subscribes the given page handler to its Clicked
		/// event.
		/// </summary>
		private static ImageButton CreateIconButton(int column, string glyph, EventHandler clicked)
		{
			ImageButton button = new ImageButton();
			button.HeightRequest = 20;
			Grid.SetColumn(button, column);
			button.Clicked += clicked;
			FontImageSource icon = new FontImageSource();
			icon.FontFamily = "maticons";
			icon.Glyph = glyph;
			// The icon takes the Micro named size and the "Gray500" color resource, which the cast
			// requires to be a Color.
			icon.Size = Device.GetNamedSize(NamedSize.Micro, typeof(FontImageSource));
			icon.Color = (Color)Application.Current.Resources["Gray500"];
			button.Source = icon;
			return button;
		}

		/// <summary>
		/// Builds a count bubble bound to the given path; IntToBoolConverter hides it when the
		/// count is 0.
		/// </summary>
		private static ContentView CreateCountBadge(string path, int column)
		{
			ContentView badge = new ContentView();
			badge.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: new CommunityToolkit.Maui.Converters.IntToBoolConverter()));
			badge.BackgroundColor = Colors.Transparent;
			Grid.SetColumn(badge, column);
			// In a 40-wide cell the 20 left margin leaves exactly the 20-wide badge, and the 24
			// bottom margin raises it toward the icon's upper corner.
			badge.Margin = new Thickness(20, 0, 0, 24);
			badge.WidthRequest = 20;
			badge.HeightRequest = 20;
			badge.Padding = new Thickness(0);

			Frame badgeFrame = new Frame();
			badgeFrame.BackgroundColor = (Color)Application.Current.Resources["Primary"];
			// A corner radius of 20 on a 20-by-20 frame rounds it into a bubble.
			badgeFrame.CornerRadius = 20;
			badgeFrame.Padding = new Thickness(0);

			Label countLabel = new Label();
			// The text binds the same path as the visibility, so a shown badge always displays
			// that nonzero count.
			countLabel.SetBinding(Label.TextProperty, new Binding(path));
			countLabel.TextColor = Colors.White;
			countLabel.FontSize = 10;
			countLabel.HorizontalTextAlignment = TextAlignment.Center;
			countLabel.VerticalTextAlignment = TextAlignment.Center;

			badgeFrame.Content = countLabel;
			badge.Content = badgeFrame;
			return badge;
		}
	}
}
