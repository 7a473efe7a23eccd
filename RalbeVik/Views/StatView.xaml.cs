/*
 * Shows a season summary and four boards, one panel at a time. On appearing while the inherited
 * _loadData flag is true, it loads the seasons, then every board at once, then the notification
 * count, and then clears the flag so later appearances don't reload. A season picked in the picker
 * reloads the boards for that season. The panel buttons pass through ShowPanel, which sets all
 * five visibility flags together.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Localization;
using Norlatia.Services;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

public partial class StatView : BasePage
{
    private readonly StatViewModel _viewModel;

    /// <summary>
    /// The season summary and the offense, defense, defense-scorer and Elo boards of a season.
    /// </summary>
    public StatView()
    {
        InitializeComponent();
        _viewModel = MauiProgram.Services.GetRequiredService<StatViewModel>();
        BindingContext = _viewModel;
        // Places the bottom menu in column 0, row 1 of the root grid.
        RootGrid.Add(CreateBottomMenu(), 0, 1);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loadData)
        {
            try
            {
                await _viewModel.GetSeasons();
                await LoadBoards();
                await _viewModel.GetNotificationsCount();
                // This is cleared only after every step succeeds; if any await throws, the flag
                // stays true and the next appearance retries the whole load.
                _loadData = false;
            }
            catch (Exception)
            {
                await ToastService.ShowAlert(AppLocalization.GeneralError);
            }
        }
    }

    /// <summary>
    /// The five requests run concurrently. WhenAll faults if any one of them faults, so a single
    /// failing board reaches the catch even if the others loaded.
    /// </summary>
    private Task LoadBoards() => Task.WhenAll(
        _viewModel.GetMainSeasonStats(),
        _viewModel.GetOffenseScoreboard(),
        _viewModel.GetDefenseReceivedScoreboard(),
        _viewModel.GetDefenseGivenScoreboard(),
        _viewModel.GetEloScoreboard());

    private async void Season_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Selection changes during the first load are ignored, because OnAppearing loads the
        // boards itself.
        if (_loadData)
        {
            return;
        }
        _viewModel.CurrentSeason = (Norlatia.Models.Dto.Season)((Picker)sender).SelectedItem;
        try
        {
            await LoadBoards();
        }
        catch (Exception)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError);
        }
    }

    private void Summary_Clicked(object sender, EventArgs e) => ShowPanel(summary: true);
    private void Offense_Clicked(object sender, EventArgs e) => ShowPanel(offense: true);
    private void Defense_Clicked(object sender, EventArgs e) => ShowPanel(defense: true);
    private void DefenseScorer_Clicked(object sender, EventArgs e) => ShowPanel(defenseScorer: true);
    private void Elo_Clicked(object sender, EventArgs e) => ShowPanel(elo: true);

    /// <summary>
    /// Exactly one panel shows: the view model's flags don't reset each other.
    /// </summary>
    private void ShowPanel(bool summary = false, bool offense = false, bool defense = false, bool defenseScorer = false, bool elo = false)
    {
        // Every call writes all five flags. For example, Elo_Clicked passes only elo: true, giving
        // false, false, false, false, true.
        _viewModel.IsSummaryVisible = summary;
        _viewModel.IsOffenseVisible = offense;
        _viewModel.IsDefenseVisible = defense;
        _viewModel.IsDefenseScorerVisible = defenseScorer;
        _viewModel.IsEloVisible = elo;
    }

    protected override void HandleNotificationsUpdated(int count) => _viewModel.NotificationsCount = count;
}
