/*
 * Builds, in code, the visual for one ranking row: a single 24-unit-high grid with medal,
 * position, name, match ratio and average points columns. Every value is bound by property path to
 * the row's binding context. Each text column holds a pair of labels in the same cell: a plain one
 * shown when Qualifies is true, and a struck-through copy shown through an inverted binding when
 * it is false.
 */
using CommunityToolkit.Maui.Converters;
using RalbeVik.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace RalbeVik.Views;

public partial class DashboardView : BasePage
{
    private sealed class RankingRowTemplate
    {
        internal object[] parentValues;
        internal DashboardView root;

        public RankingRowTemplate()
        {
        }

        /// <summary>
        /// Creates a new Grid on every call, so each row gets its own controls.
        /// </summary>
        internal object LoadDataTemplate()
        {
            Grid row = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0.0)
            };
            row.RowDefinitions.Add(new RowDefinition { Height = 24.0 });
            // Column widths are 30 for the medal and 24 for the position. The star column takes
            // whatever width is left for the name, and the last two columns are fixed at 80 and
            // 50.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = 30.0 });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = 24.0 });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = 80.0 });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = 50.0 });

            Image medal = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20.0,
                WidthRequest = 20.0
            };
            medal.SetBinding(Image.SourceProperty, "MedalSource");
            medal.SetBinding(VisualElement.IsVisibleProperty, "Qualifies");
            Grid.SetColumn(medal, 0);
            row.Children.Add(medal);

            Label position = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            position.SetBinding(Label.TextProperty, "PositionText");
            // Medal and position have no struck-through counterpart, so non-qualifying rows leave
            // the first two columns empty.
            position.SetBinding(VisualElement.IsVisibleProperty, "Qualifies");
            Grid.SetColumn(position, 1);
            row.Children.Add(position);

            // Both calls target the same cell, and only the visibility bindings decide which label
            // shows.
            AddLabel(row, 2, TextAlignment.Start, "DisplayName", null, true);
            AddLabel(row, 2, TextAlignment.Start, "DisplayName", null, false);
            AddLabel(row, 3, TextAlignment.Center, "MatchRatio", null, true);
            AddLabel(row, 3, TextAlignment.Center, "MatchRatio", null, false);
            // The format keeps up to two decimals and drops trailing zeros, so 3.456 shows as 3.46
            // and 4.0 shows as 4.
            AddLabel(row, 4, TextAlignment.Center, "AvaragePoints", "{0:0.##}", true);
            AddLabel(row, 4, TextAlignment.Center, "AvaragePoints", "{0:0.##}", false);
            return row;
        }

        /// <summary>
        /// A null stringFormat leaves the bound text unformatted.
        /// </summary>
        private static void AddLabel(Grid row, int column, TextAlignment horizontalAlignment, string path, string stringFormat, bool qualified)
        {
            Label label = new Label
            {
                HorizontalTextAlignment = horizontalAlignment,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            if (qualified)
            {
                label.SetBinding(VisualElement.IsVisibleProperty, "Qualifies");
            }
            else
            {
                label.TextDecorations = TextDecorations.Strikethrough;
                // The converter flips Qualifies, so this label is visible only when the value is
                // false.
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding("Qualifies", converter: new InvertedBoolConverter()));
            }
            Grid.SetColumn(label, column);
            row.Children.Add(label);
        }
    }
}
