/*
 * Shows one match's achievements in a popup with a close button. The achievements are copied into
 * a new ObservableCollection on a freshly resolved view model. Each row binds the achievement's
 * player name, name and description.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Models.Dto;
using RalbeVik.ViewModels;
using System.Collections.ObjectModel;

namespace RalbeVik.Views;

/// <summary>
/// The achievements of one match, from its card on the dashboard.
/// </summary>
public class MatchTrophiesPopup : Popup
{
    public MatchTrophiesPopup(IEnumerable<GetMatchAchievementDto> achievements)
    {
        var viewModel = MauiProgram.Services.GetRequiredService<MatchTrophiesViewModel>();
        viewModel.TrophiesCollection = new ObservableCollection<GetMatchAchievementDto>(achievements);
        BindingContext = viewModel;

        var list = new CollectionView
        {
            ItemTemplate = new DataTemplate(() => new VerticalStackLayout
            {
                Padding = new Thickness(5),
                Children = { TextOf("PlayerDisplayName"), TextOf("Name"), TextOf("Description") }
            })
        };
        list.SetBinding(ItemsView.ItemsSourceProperty, "TrophiesCollection");
        var close = new Button { Text = "OK" };
        // Close comes from the toolkit Popup and dismisses it.
        close.Clicked += (s, e) => Close();
        Content = new VerticalStackLayout { Padding = new Thickness(10), Children = { list, close } };
    }

    /// <summary>
    /// Each call makes a new Label, so every row built from the template gets its own labels.
    /// </summary>
    private static Label TextOf(string path)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, path);
        return label;
    }
}
