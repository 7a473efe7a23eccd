/*
 * Builds the visual for one set chip on a match card: a framed three-column grid showing team A's
 * score, a colon, then team B's score. Each part is bound to the chip's data context. The nested
 * SetChipTemplate keeps a reference to the dashboard and instantiates a freshly built template.
 * Each call therefore yields a new frame with its own labels and converters. Score colours follow
 * the TeamAWon and TeamBWon flags, and the frame background follows IsHallOfShameResult.
 */
using Norlatia.Localization;
using RalbeVik.Converters;

namespace RalbeVik.Views;

public partial class DashboardView : BasePage
{
    /// <summary>
    /// The set chips of a match card, built from the set template below.
    /// </summary>
    private sealed class SetChipTemplate
    {
        /// <summary>
        /// Must be assigned before LoadDataTemplate runs, because the template property it reads is
        /// an instance member of the dashboard.
        /// </summary>
        internal DashboardView root;

        /// <summary>
        /// Each call goes through the getter to get a new DataTemplate and creates its content
        /// once, returning the Frame typed as object.
        /// </summary>
        internal object LoadDataTemplate() => root.SetChipDataTemplate.CreateContent();
    }

    /// <summary>
    /// Every access builds a new DataTemplate, and its factory lambda runs for each created item,
    /// so no label or frame is shared between chips.
    /// </summary>
    private DataTemplate SetChipDataTemplate
    {
        get
        {
            return new DataTemplate(() =>
            {
                // A separate converter for each chip, used only by the frame background binding at
                // the end.
                BoolToHallOfShameBackColorConverter BoolToHallOfShameBackColorConverter = new();

                Label scoreTeamALabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center
                };
                scoreTeamALabel.SetBinding(Label.TextProperty, "ScoreTeamA");
                // The score colour depends on whether team A won this set; the team B label
                // mirrors this with TeamBWon.
                scoreTeamALabel.SetBinding(Label.TextColorProperty,
                                           new Binding("TeamAWon", converter: new BoolToPrimarySecondaryColorConverter()));
                // The scores sit either side of the separator column and are aligned towards it
                // (End here, Start for team B), so both hug the colon.
                Grid.SetColumn(scoreTeamALabel, 0);

                Label scoreTeamBLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                scoreTeamBLabel.SetBinding(Label.TextProperty, "ScoreTeamB");
                scoreTeamBLabel.SetBinding(Label.TextColorProperty,
                                           new Binding("TeamBWon", converter: new BoolToPrimarySecondaryColorConverter()));
                Grid.SetColumn(scoreTeamBLabel, 2);

                Label separatorLabel = new Label
                {
                    Text = ":",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(separatorLabel, 1);

                Frame frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(1, 0, 1, 0),
                    Content = new Grid
                    {
                        ColumnDefinitions =
                            {
                                new ColumnDefinition
                                {
                                    // Fixed widths give every chip 20 + 10 + 20 = 50 units plus
                                    // 1-unit side margins, so all chips have the same width
                                    // whatever their scores.
                                    Width = new GridLength(20)
                                },
                                new ColumnDefinition
                                {
                                    Width = new GridLength(10)
                                },
                                new ColumnDefinition
                                {
                                    Width = new GridLength(20)
                                }
                            },

                        Children =
                                {
                                    scoreTeamALabel,
                                    scoreTeamBLabel,
                                    separatorLabel
                                }
                    }
                };
                // Hall-of-shame sets get a distinct background through the converter created at
                // the top of the factory.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                                 new Binding("IsHallOfShameResult", converter: BoolToHallOfShameBackColorConverter));

                return frame;
            });
        }
    }
}
