/*
 * Code-behind for the dashboard page, which lists matches, a scoreboard and a notification count
 * for the chosen season. The view model and user service come from the app's service provider, and
 * the view model is the binding context. When the page appears with the _loadData flag set,
 * seasons load first, then the first page of matches and the other data. Scrolling appends further
 * pages until a fetch reports no more. Navigation handlers set _loadData so the lists refresh on
 * return. Each handler removes any earlier page of the target type before pushing a new one.
 */
using CommunityToolkit.Maui.Views;
using RalbeVik.ViewModels;
using Norlatia.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Services.Interfaces;
using System.ComponentModel.DataAnnotations;
using Norlatia.Localization;
using Norlatia.Services;

namespace RalbeVik.Views;

public partial class DashboardView : BasePage
{
	DashboardViewModel _viewModel;
	/// <summary>
	/// Zero-based index of the last requested page of matches. It goes back to 0 on reload and on a
	/// season change, and goes up by one for each further page.
	/// </summary>
	int _page;
    Unathorized _loginPopup = new Unathorized();
    /// <summary>
    /// Cleared when GetMatches returns false. Set true again whenever paging restarts at page 0.
    /// </summary>
    bool _loadMoreAvailable = true;
	readonly IUserService _userService;
	public DashboardView()
	{
		InitializeComponent();
		_viewModel = MauiProgram.Services.GetService<DashboardViewModel>();
		_userService = MauiProgram.Services.GetRequiredService<IUserService>();
		BindingContext = _viewModel;
		// Each match card is built by MatchCardTemplate, which gets this page as its root.
		CollectionViewMatches.ItemTemplate = new DataTemplate(new MatchCardTemplate { root = this }.LoadDataTemplate);

    }
	protected override async void OnAppearing()
	{
		base.OnAppearing();
        // Set before HandleToolbarItems, which shows toolbar items only when the user is logged
        // in.
        _viewModel.LoggedIn = _userService?.CurrentUser != null;
        HandleToolbarItems();
        try
        {
            if (_loadData)
            {
				// Seasons finish loading before the remaining three calls start. Those three then
				// run concurrently.
				await _viewModel.GetSeasons();
                _loadMoreAvailable = true;
                // The assignment resets _page and passes 0 as the page to fetch.
                await Task.WhenAll(_viewModel.GetMatches(_page = 0), _viewModel.GetScoreboard(), _viewModel.GetNotificationsCount());

            }
			// Reached only when the loads succeed. An exception skips this line, so the next
			// appearance tries again.
			_loadData = false;
        }
        catch (UnauthorizedAccessException e)
        {
            await ToastService.ShowAlert(AppLocalization.Unauthorized, true);
        }
        catch (Exception e)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError, true);
        }



	}
    async void Profile_Clicked(object sender, EventArgs e)
    {
		RemoveNavigationPage(typeof(ProfileView), true);
		await Navigation.PushAsync(new ProfileView());
	}
    private async void CollectionViewMatches_LoadMore(object sender, EventArgs e)
    {
		if (!_loadMoreAvailable)
		{
			return;
		}
		// Incremented before the fetch. The catch block undoes it so the next scroll asks for the
		// same page again.
		_page++;
		try
		{
			// The fetch's boolean result decides whether further scroll events are allowed to
			// fetch.
			_loadMoreAvailable = await _viewModel.GetMatches(_page);
		}
		catch(Exception ex)
		{
			_page--;
            await ToastService.ShowAlert(AppLocalization.GeneralError, true);
        }
          
    }
    private async void Season_SelectedIndexChanged(object sender, EventArgs e)
    {
		var picker = sender as Picker;
		// Assumes the picker's items are Season objects.
		Season selectedSeason = (Season)picker.SelectedItem;
		_viewModel.CurrentSeason = selectedSeason;
		// A new season restarts paging from the first page. The notification count is not reloaded
		// here.
		_page = 0;
		_loadMoreAvailable = true;
        try
        {
            await Task.WhenAll(_viewModel.GetMatches(_page), _viewModel.GetScoreboard());
        }
        catch (Exception)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError, true);
        }
    }
    private async void Logout_Clicked(object sender, EventArgs e)
    {
        if (_viewModel.LoggedIn)
        {
            // Asks for confirmation only when logged in, in the localized Yes/No form.
            bool answer = await DisplayAlert($"{AppLocalization.Logout}?", AppLocalization.LogoutConfirm, AppLocalization.Yes, AppLocalization.No);
            if (answer)
            {
                _userService.Logout();
                // Replaces the whole navigation stack with a fresh one rooted at the start page.
                Application.Current.MainPage = new Microsoft.Maui.Controls.NavigationPage(new AppStartView());
            }
        }
      
    }
    async void Popup_Closed(object sender, CommunityToolkit.Maui.Core.PopupClosedEventArgs e)
    {
        // A null result leaves the dashboard unchanged. Otherwise the match is created from the
        // returned model and its in-progress page is opened.
        if(e.Result != null)
        {
            _viewModel.CreateMatch(e.Result as CreateMatchModel);
            // Flags a reload so the new match shows when the user comes back.
            _loadData = true;
            RemoveNavigationPage(typeof(MatchInProgressView), true);
            await Navigation.PushAsync(new MatchInProgressView());
        }
    }
    void HandleToolbarItems()
    {
        // Clearing first stops repeated appearances from piling up duplicate items.
        ToolbarItems.Clear();
        Color textColor = Color.FromArgb("ffffff");
        // Light text resources are used when the theme in force, the user's or else the platform's, is
        // Light. Otherwise the White resource is used.
        if (Application.Current.RequestedTheme == AppTheme.Light)
        {
            Application.Current.Resources.TryGetValue("DefaultText", out object textColorObj);
            textColor = (Color)textColorObj;
        }
        else
        {
            Application.Current.Resources.TryGetValue("White", out object textColorObj);
            textColor = (Color)textColorObj;
        }

        var logOutItem = new ToolbarItem()
        {
            IconImageSource = new FontImageSource
            {
                FontFamily = "maticons",
                Glyph = "\uF343",
                Size = 20,
                Color = textColor
            }
        };
        logOutItem.Clicked += Logout_Clicked;
        var profileItem = new ToolbarItem()
        {
            IconImageSource = new FontImageSource
            {
                FontFamily = "maticons",
                Glyph = "\uF004",
                Size = 20,
                Color = textColor
            }
        };
        profileItem.Clicked += Profile_Clicked;
        // A logged-out user gets an empty toolbar.
        if (_viewModel.LoggedIn)
        {
            ToolbarItems.Add(profileItem);
            ToolbarItems.Add(logOutItem);
        }
    }
    async void GoToMatchDetail_Clicked(object sender, EventArgs e)
    {
        // Marks the dashboard for reload after the detail page is left.
        _loadData = true;
        var menu = sender as ImageButton;
        var match = menu.BindingContext as GetMatchDto;
        RemoveNavigationPage(typeof(MatchDetailView), true);
        await Navigation.PushAsync(new MatchDetailView(match));
    }
    private async void ThumbsUp_Clicked(object sender, EventArgs e)
    {
        var menu = sender as ImageButton;
        var match = menu.BindingContext as GetMatchDto;
        // The match comes from the tapped button's binding context, which is the card's
        // GetMatchDto.
        await _viewModel.GiveThumbsUp(match.Id);
    }
    private async void ThumbsDown_Clicked(object sender, EventArgs e)
    {
        var menu = sender as ImageButton;
        var match = menu.BindingContext as GetMatchDto;
        await _viewModel.GiveThumbsDown(match.Id);
    }
	private void Trophies_Clicked(object sender, EventArgs e)
	{
		var menu = sender as ImageButton;
		var match = menu.BindingContext as GetMatchDto;
		// The popup gets only the match's achievements.
		var popup = new MatchTrophiesPopup(match.Achievements);
        this.ShowPopup(popup);
    }
    /// <summary>
    /// Only the matchId argument is used. The emojis of that one match are fetched again.
    /// </summary>
    protected override async void HandleEmojiReceived(int matchId, int playerId, string type, int count)
	{
		await _viewModel.GetMatchEmojies(matchId);
	}
    protected override async void HandleMessageReceived(int matchId, int playerId, int count)
    {
		// Reloads comments for the single match that received a message.
		await _viewModel.GetMatchComments(matchId);
    }
    protected override void HandleNotificationsUpdated(int count)
    {
		// The pushed count is used directly, with no fetch.
		_viewModel.NotificationsCount = count;
    }

    private async void StatsClicked(object sender, TappedEventArgs e)
		{
            RemoveNavigationPage(typeof(StatView), true);
            await Navigation.PushAsync(new StatView());
        }

		private void DashboardClicked(object sender, TappedEventArgs e)
		{

		}

		private async void TrophiesClicked(object sender, TappedEventArgs e)
		{
            RemoveNavigationPage(typeof(TrophyView), true);
            await Navigation.PushAsync(new TrophyView());
        }

		private async void NotificationsClicked(object sender, TappedEventArgs e)
		{
			RemoveNavigationPage(typeof(NotificationsView), true);
			await Navigation.PushAsync(new NotificationsView());
		}
    private async void AddMatchClicked(object sender, TappedEventArgs e)
    {
        try
        {
            // Players are awaited before the popup is built. If the fetch fails, an error toast
            // appears and no popup opens.
            var popup = new PlayMatchSelectionPopup(await _viewModel.GetPlayers());
            this.ShowPopup(popup);
            // The close handler is attached after ShowPopup returns.
            popup.Closed += Popup_Closed;
        }
        catch (Exception ex)
        {
            await ToastService.ShowAlert(AppLocalization.GeneralError, true);
        }
    }

    private async void MatchTapped(object sender, TappedEventArgs e)
    {
        _loadData = true;
        var grid = sender as Grid;
        var match = grid.BindingContext as GetMatchDto;
        RemoveNavigationPage(typeof(MatchDetailView), true);
        await Navigation.PushAsync(new MatchDetailView(match));
    }
    private async void PlayerSelected_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The tapped entry is read from the scoreboard's SelectedItem, not from the event
            // arguments.
            var item = CollectionViewScoreboard.SelectedItem as MainScoreboardItemDto;
        RemoveNavigationPage(typeof(PlayerDetailView), true);
        await Navigation.PushAsync(new PlayerDetailView(item.Id));
    }
}
