/*
 * Builds, in code, the visual row for one invitation player in the popup's list: a one-row grid
 * with an icon column, a spacer column and a name column. Every binding has no explicit source, so
 * it resolves against the item that the list assigns as the row's BindingContext, reading
 * IsVisible, IsInvitationSelected and FullName. The selected and not-selected icons and labels
 * share the same cells, and IsInvitationSelected or its inverse decides which one of each pair
 * shows. A tap anywhere on the row is routed to the owning popup.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Norlatia.Localization;
using RalbeVik.Converters;

namespace RalbeVik.Views;

public partial class PlayMatchSelectionPopup : Popup
{
    private sealed partial class InvitationPlayersTemplateLoader
    {
        /// <summary>
        /// The row's tap is wired to root's handler, so root must be assigned before
        /// LoadDataTemplate runs, or that wiring fails.
        /// </summary>
        internal object[] parentValues; internal PlayMatchSelectionPopup root;
        /// <summary>
        /// Each call returns a brand-new Grid, so every list item gets its own elements and gesture
        /// recognizer rather than sharing one instance.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var invitationRow = new Grid {HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0)};
            invitationRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));
            // One fixed 24-unit row; the columns are 20 units for the icon, a 10-unit gap and a
            // star-sized remainder for the name.
            invitationRow.RowDefinitions.Add(new RowDefinition {Height = new GridLength(24)});
            invitationRow.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(20)});
            invitationRow.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(10)});
            invitationRow.ColumnDefinitions.Add(new ColumnDefinition());

            var invitationSelectedImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = new FontImageSource
                {
                    FontFamily = "maticons",
                    Glyph = "\uF134",
                    Size = 16,
                    Color = Colors.White
                }
            };
            Grid.SetColumn(invitationSelectedImage, 0);
            // Shown only while IsInvitationSelected is true; the pair image below uses the
            // inverted binding, so for a bool value exactly one icon is visible.
            invitationSelectedImage.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    "IsInvitationSelected"
                )
            );
            invitationRow.Children.Add(invitationSelectedImage);

            var invitationNotSelectedIcon = new FontImageSource
            {
                FontFamily = "maticons",
                Glyph = "\uF15A",
                Size = 16
            };
            // The same resource is passed for the light and dark themes, so this icon keeps the
            // DefaultText colour in both; the lookup and cast fail if that key is missing or does
            // not hold a Color.
            invitationNotSelectedIcon.SetAppThemeColor(
                FontImageSource.ColorProperty,
                (Color)Application.Current.Resources["DefaultText"],
                (Color)Application.Current.Resources["DefaultText"]
            );

            var invitationNotSelectedImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Source = invitationNotSelectedIcon
            };
            Grid.SetColumn(invitationNotSelectedImage, 0);
            invitationNotSelectedImage.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    "IsInvitationSelected",
                    converter: new InvertedBoolConverter()
                )
            );
            invitationRow.Children.Add(invitationNotSelectedImage);

            // The selected label forces white text, while the not-selected one keeps the default
            // label colour; both show the same FullName in column 2.
            var fullNameLabelSelected = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Colors.White,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(fullNameLabelSelected, 2);
            fullNameLabelSelected.SetBinding(
                Label.TextProperty,
                new Binding(
                    "FullName"
                )
            );
            fullNameLabelSelected.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    "IsInvitationSelected"
                )
            );
            invitationRow.Children.Add(fullNameLabelSelected);
    
            var fullNameLabelNotSelected = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(fullNameLabelNotSelected, 2);
            fullNameLabelNotSelected.SetBinding(
                Label.TextProperty,
                new Binding(
                    "FullName"
                )
            );
            fullNameLabelNotSelected.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    "IsInvitationSelected",
                    converter: new InvertedBoolConverter()
                )
            );
            invitationRow.Children.Add(fullNameLabelNotSelected);
            // The row background follows IsInvitationSelected through
            // BoolToPrimaryTransparentColorConverter.
            invitationRow.SetBinding(
                VisualElement.BackgroundColorProperty,
                new Binding(
                    "IsInvitationSelected",
                    converter: new BoolToPrimaryTransparentColorConverter()
                )
            );
            var invitationPlayerTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // The gesture sits on the whole grid, including the spacer column, so the sender the
            // handler receives is this row, whose BindingContext is the tapped item.
            invitationPlayerTap.Tapped += root.SelectInvitationPlayer;
            invitationRow.GestureRecognizers.Add(invitationPlayerTap);

            return invitationRow;
        }
    }
}
