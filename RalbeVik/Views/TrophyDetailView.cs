/*
 * Shows one player's achievements in a season as rows of name, description and level under the
 * player's name. The season and name go to the view model at construction. The achievements and
 * the notification count are fetched when the page appears, but only while the inherited _loadData
 * flag is set.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Localization;
using Norlatia.Models.Dto;
using Norlatia.Services;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

/// <summary>
/// One player's achievements of a season, from the trophy table.
/// </summary>
public class TrophyDetailView : BasePage
{
    private readonly TrophyDetailViewModel _viewModel;
    private readonly int _playerId;

    public TrophyDetailView(Season season, int playerId, string playerName)
    {
        Title = AppLocalization.Trophies;
        _playerId = playerId;
        _viewModel = MauiProgram.Services.GetRequiredService<TrophyDetailViewModel>();
        _viewModel.CurrentSeason = season;
        _viewModel.PlayerName = playerName;
        BindingContext = _viewModel;

        var list = new CollectionView
        {
            ItemTemplate = new DataTemplate(() => new VerticalStackLayout
            {
                Padding = new Thickness(5),
                Children = { BoundLabel("Name"), BoundLabel("Description"), BoundLabel("Level") }
            })
        };
        list.SetBinding(ItemsView.ItemsSourceProperty, "AchievementsCollection");
        SetContentWithMenu(new VerticalStackLayout { Padding = new Thickness(10), Children = { BoundLabel("PlayerName"), list } });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loadData)
        {
            try
            {
                // GetAchievements appends, so a reload starts from an empty list.
                _viewModel.AchievementsCollection.Clear();
                await _viewModel.GetAchievements(_playerId);
                await _viewModel.GetNotificationsCount();
                // The flag is cleared only after both requests succeed. After a failure it stays
                // set, so the next appearance clears the list and loads again once the error alert
                // has been shown.
                _loadData = false;
            }
            catch (Exception)
            {
                await ToastService.ShowAlert(AppLocalization.GeneralError);
            }
        }
    }

    protected override void HandleNotificationsUpdated(int count) => _viewModel.NotificationsCount = count;
}
