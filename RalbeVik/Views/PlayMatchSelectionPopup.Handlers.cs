using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Localization;
using Norlatia.Models.Dto;
using Norlatia.Services;
using RalbeVik.ViewModels;

using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Layouts;


namespace RalbeVik.Views;

public partial class PlayMatchSelectionPopup : Popup
{
    private readonly PlayMatchSelectionViewModel _viewModel;
    private CollectionView CollectionViewPlayers;
    private CollectionView CollectionViewPlayersInvitation;

    /// <summary>
    /// Offers a saved match to resume, else the players to choose four from or to invite.
    /// </summary>
    public PlayMatchSelectionPopup(IEnumerable<PlayerDto> players)
    {
        InitializeComponent();
        _viewModel = MauiProgram.Services.GetRequiredService<PlayMatchSelectionViewModel>();
        _viewModel.SetPlayers(players);
        _viewModel.LoadSavedMatch();
        // Set after the players and any saved match are loaded, so the first binding pass already
        // shows them.
        BindingContext = _viewModel;
    }

    private sealed class PlayersTemplateLoader
    {
        internal object[] parentValues;
        internal PlayMatchSelectionPopup root;

        internal object LoadDataTemplate() => root.CreatePlayerTemplate();
    }

    private void FilterChanged(object sender, TextChangedEventArgs e) => Filter(_viewModel.FilteredPlayers, e.NewTextValue);

    private void InvitationFilterChanged(object sender, TextChangedEventArgs e) => Filter(_viewModel.InvitationFilteredPlayers, e.NewTextValue);

    /// <summary>
    /// Hides players rather than removing them, so their selection survives filtering. Blank text
    /// shows everyone; otherwise the trimmed text must be a case-insensitive part of FullName, so "
    /// ann" matches "Joanna".
    /// </summary>
    private static void Filter(IEnumerable<PlayerDto> players, string text)
    {
        foreach (var player in players)
        {
            player.IsVisible = string.IsNullOrWhiteSpace(text) || player.FullName.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    private void SelectPlayer(object sender, TappedEventArgs e)
    {
        var player = (PlayerDto)((BindableObject)sender).BindingContext;
        player.IsSelected = !player.IsSelected;
        // True only at exactly four selected players, counted over all players including those the
        // filter hides; a fifth selection makes it false again.
        _viewModel.AllPlayersSelected = _viewModel.Players.Count(x => x.IsSelected) == 4;
    }

    private void SelectInvitationPlayer(object sender, TappedEventArgs e)
    {
        var player = (PlayerDto)((BindableObject)sender).BindingContext;
        player.IsInvitationSelected = !player.IsInvitationSelected;
    }

    /// <summary>
    /// An async void handler has no caller to observe a failure, so every error ends in the general
    /// alert and MatchDecided stays unset.
    /// </summary>
    private async void Continue_Clicked(object sender, EventArgs e)
    {
        try
        {
            await _viewModel.GetTeams(_viewModel.Players.Where(x => x.IsSelected).ToList());
            _viewModel.MatchDecided = true;
        }
        catch (Exception)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError);
        }
    }

    /// <summary>
    /// A team's first player plays offense and its last defense, so reversing swaps them.
    /// </summary>
    private void SwapTeamA_Clicked(object sender, EventArgs e)
    {
        _viewModel.Match.TeamA.Reverse();
        // Called after the reversal, so it works on the new order.
        _viewModel.TeamsSwapped();
    }

    private void SwapTeamB_Clicked(object sender, EventArgs e)
    {
        _viewModel.Match.TeamB.Reverse();
        _viewModel.TeamsSwapped();
    }

    private void Play_Clicked(object sender, EventArgs e) => Close(_viewModel.Match);

    private void Cancel_Clicked(object sender, EventArgs e) => Close();

    private void PlayResume_Clicked(object sender, EventArgs e) => Close(_viewModel.Match);

    /// <summary>
    /// Drops the saved match from preferences and the view model; the popup stays open for a new
    /// selection of players.
    /// </summary>
    private void CancelResume_Clicked(object sender, EventArgs e)
    {
        Preferences.Set("currentMatch", null);
        _viewModel.Match = null;
        _viewModel.SavedMatchExists = false;
    }

    /// <summary>
    /// Closes only once the invitations have gone out; on failure the popup stays open after the
    /// alert.
    /// </summary>
    private async void SendInvitation_Clicked(object sender, EventArgs e)
    {
        try
        {
            await _viewModel.SendInvitationToPlayers(_viewModel.Players.Where(x => x.IsInvitationSelected).ToList());
            Close();
        }
        catch (Exception)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError);
        }
    }
}
