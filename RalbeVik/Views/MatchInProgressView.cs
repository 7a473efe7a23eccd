/*
 * Shows the match in progress and turns taps into view-model calls. The layout is built in code
 * and bound to a MatchInProgressViewModel taken from the service provider. The bindings read
 * CurrentSet.TeamA and CurrentSet.TeamB through the Score, Offense and Defense names of
 * MatchSetTeam. Goals, swaps, pause and resume all go to the view model, and a GoalAdded result of
 * true pops the page.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Localization;
using Norlatia.Models.Dto;
using Norlatia.Services;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

/// <summary>
/// The match being played: the current set's four players in their positions, both scores and
/// the set's time. Tapping a player gives them a goal, their "-1" takes their last goal back.
/// </summary>
public class MatchInProgressView : BasePage
{
    private readonly MatchInProgressViewModel _viewModel;

    public MatchInProgressView()
    {
        Title = "Match";
        _viewModel = MauiProgram.Services.GetRequiredService<MatchInProgressViewModel>();
        BindingContext = _viewModel;

        // Row 0 holds the team names, row 1 the scores, rows 2 and 3 the offense and defense
        // players, and row 4 the swap buttons; column 0 is Team A and column 1 is Team B.
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }, RowSpacing = 10 };
        grid.Add(new Label { Text = AppLocalization.TeamA }, 0, 0);
        grid.Add(new Label { Text = AppLocalization.TeamB }, 1, 0);
        grid.Add(BoundLabel("CurrentSet.TeamA.Score"), 0, 1);
        grid.Add(BoundLabel("CurrentSet.TeamB.Score"), 1, 1);
        grid.Add(PlayerTile("CurrentSet.TeamA.Offense"), 0, 2);
        grid.Add(PlayerTile("CurrentSet.TeamB.Offense"), 1, 2);
        grid.Add(PlayerTile("CurrentSet.TeamA.Defense"), 0, 3);
        grid.Add(PlayerTile("CurrentSet.TeamB.Defense"), 1, 3);
        // CurrentSet is read when the button is clicked, not when it is built, so the swap applies
        // to whichever set is current at that moment.
        grid.Add(ActionButton("Swap", (s, e) => _viewModel.SwapOffenseAndDefense(_viewModel.CurrentSet.TeamA), "AllowChangeOffenseAndDefense"), 0, 4);
        grid.Add(ActionButton("Swap", (s, e) => _viewModel.SwapOffenseAndDefense(_viewModel.CurrentSet.TeamB), "AllowChangeOffenseAndDefense"), 1, 4);

        var pause = ActionButton("Pause", Pause_Clicked);
        // The pause button shows only while IsPaused is false.
        pause.SetBinding(VisualElement.IsVisibleProperty, "IsPaused", converter: new Converters.InvertedBoolConverter());
        Content = new VerticalStackLayout
        {
            Padding = new Thickness(10),
            Spacing = 10,
            Children = { BoundLabel("ElapsedTime", "{0:mm\\:ss}"), grid, pause, ActionButton("Resume", Resume_Clicked, "IsPaused") }
        };
    }

    /// <summary>
    /// The Id binding fills CommandParameter without any Command, so the parameter only carries the
    /// player's id to the Clicked handlers.
    /// </summary>
    private View PlayerTile(string path)
    {
        var goal = new Button();
        goal.SetBinding(Button.TextProperty, path + ".DisplayName");
        goal.SetBinding(Button.CommandParameterProperty, path + ".Id");
        goal.Clicked += Goal_Clicked;
        var takeBack = new Button { Text = "-1" };
        takeBack.SetBinding(Button.CommandParameterProperty, path + ".Id");
        takeBack.Clicked += (s, e) => _viewModel.GoalRemoved((int)((Button)s).CommandParameter);
        return new HorizontalStackLayout { goal, takeBack };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // _loadData is cleared only after both loads succeed, so after an error the next
        // appearance tries again.
        if (_loadData)
        {
            try
            {
                _viewModel.LoadMatch();
                await _viewModel.LoadTeamSettings();
                _loadData = false;
            }
            catch (Exception)
            {
                await ToastService.ShowAlert(AppLocalization.GeneralError);
            }
        }
    }

    private async void Goal_Clicked(object sender, EventArgs e)
    {
        // TotalSeconds is truncated, so 75.9 seconds is recorded as 75.
        var goal = new MatchSetGoal
        {
            IdPlayer = (int)((Button)sender).CommandParameter,
            CreatedAt = DateTimeOffset.Now,
            ElapsedSeconds = (int)_viewModel.ElapsedTime.TotalSeconds,
        };
        try
        {
            // A true result pops this page off the navigation stack.
            if (await _viewModel.GoalAdded(goal))
            {
                await Navigation.PopAsync();
            }
        }
        catch (Exception)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError);
        }
    }

    private void Pause_Clicked(object sender, EventArgs e)
    {
        _viewModel.PauseMatch();
        // The flag is set after PauseMatch returns, so the pause button hides only once the call
        // has run.
        _viewModel.IsPaused = true;
    }

    private void Resume_Clicked(object sender, EventArgs e)
    {
        _viewModel.ResumeMatch();
        _viewModel.IsPaused = false;
    }
}
