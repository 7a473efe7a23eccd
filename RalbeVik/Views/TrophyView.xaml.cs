/*
 * Code-behind for a page showing achievements by season, backed by a TrophyViewModel resolved from
 * the app's service provider and used as the binding context. On appearing it loads seasons and
 * achievements, guarded by the inherited _loadData flag, and picking a season reloads the
 * achievements for that season. Tapping an achievement opens its detail page, and the tab handlers
 * push other pages. Adding a match fetches players and shows a selection popup. On a non-null
 * result the page creates the match, sets _loadData again and opens the match-in-progress page.
 * Load failures show a generic localized toast.
 */
using CommunityToolkit.Maui.Views;
using Norlatia.Services;
using RalbeVik.ViewModels;

namespace RalbeVik.Views
{
    public partial class TrophyView : BasePage
    {
        private TrophyViewModel _viewModel;
        private Unathorized _loginPopup = new Unathorized();

        public TrophyView()
        {
            InitializeComponent();

            _viewModel = MauiProgram.Services.GetService<TrophyViewModel>();
            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_loadData)
            {
                try
                {
					// Seasons are fetched before achievements, and the flag is cleared only after
					// both succeed, so a failure leaves it set and the next appearance tries
					// again.
					await _viewModel.GetSeasons();
					await _viewModel.GetAchievements();
					_loadData = false;
				}
				catch (Exception ex)
				{
					await ToastService.ShowAlert(Norlatia.Localization.AppLocalization.GeneralError);
				}
			}
		}
		  
        private async void CollectionViewAchievements_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {                
            RemoveNavigationPage(typeof(TrophyDetailView));
            // The selected item must be an AchievementCollectionItemModel; its player id and
            // display name go to the detail page together with the view model's current season.
            await Navigation.PushAsync(new TrophyDetailView(_viewModel.CurrentSeason, (collectionViewAchievements.SelectedItem as Norlatia.Models.Dto.AchievementCollectionItemModel).IdPlayer, (collectionViewAchievements.SelectedItem as Norlatia.Models.Dto.AchievementCollectionItemModel).PlayerDisplayName));
        }

        private async void Season_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The direct cast throws if the sender is not a Picker or its item is not a Season,
            // and this happens outside the try block.
            var season = (Norlatia.Models.Dto.Season)((Picker)sender).SelectedItem;
            _viewModel.CurrentSeason = season;
            try
            {
                await _viewModel.GetAchievements();
            }
            catch (Exception ex) {
                await ToastService.ShowAlert(Norlatia.Localization.AppLocalization.GeneralError);
            }
        }

        private async void StatsClicked(object sender, TappedEventArgs e)
        {
            RemoveNavigationPage(typeof(StatView));
            await Navigation.PushAsync(new StatView());
        }

        private async void DashboardClicked(object sender, TappedEventArgs e)
        {
            RemoveNavigationPage(typeof(DashboardView));
            await Navigation.PushAsync(new DashboardView());
        }

        private void TrophiesClicked(object sender, TappedEventArgs e) { 
        }

        private async void NotificationsClicked(object sender, TappedEventArgs e)
        {
            RemoveNavigationPage(typeof(NotificationsView));
            await Navigation.PushAsync(new NotificationsView());
        }

        private async void AddMatchClicked(object sender, TappedEventArgs e)
        {
            try
            {
                var playersDto = await _viewModel.GetPlayers();
                var popup = new PlayMatchSelectionPopup(playersDto);
                this.ShowPopup(popup);
                popup.Closed += Popup_Closed;

            }
            catch (Exception ex) {
                await ToastService.ShowAlert(Norlatia.Localization.AppLocalization.GeneralError);
            }
        }
        private async void Popup_Closed(object sender, CommunityToolkit.Maui.Core.PopupClosedEventArgs e)
        {
            // A null Result creates no match and navigates nowhere; otherwise _loadData is set, so
            // returning to this page reloads seasons and achievements.
            if (e.Result != null)
            {
                _viewModel.CreateMatch(e.Result as Norlatia.Models.Dto.CreateMatchModel);
                _loadData = true;
                await Navigation.PushAsync(new MatchInProgressView());
            }
        }

        protected override void HandleNotificationsUpdated(int count)
        {
            _viewModel.NotificationsCount = count;
        }
    }
}
