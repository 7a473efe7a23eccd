/*
 * Shows one player's statistics. The constructor keeps the player id and resolves the view model
 * from the app's service container as the binding context. Each time the page appears, it loads
 * that player's stats and then the notification count, in that order. Notification updates from
 * the base page are copied to the view model.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Localization;
using Norlatia.Services;
using RalbeVik.ViewModels;

namespace RalbeVik.Views
{
    public partial class PlayerDetailView : BasePage
    {
        private readonly PlayerDetailViewModel _viewModel;
        private readonly int _playerId;

        /// <summary>
        /// The statistics of a player, from a scoreboard row.
        /// </summary>
        public PlayerDetailView(int playerId)
        {
            InitializeComponent();
            _playerId = playerId;
            _viewModel = MauiProgram.Services.GetRequiredService<PlayerDetailViewModel>();
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Being async void, this method must catch its own failures: a failed stats or count load
        /// shows the general error toast instead of escaping.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                await _viewModel.GetUserStats(_playerId);
                await _viewModel.GetNotificationsCount();
            }
            catch (Exception)
            {
                await ToastService.ShowAlert(AppLocalization.GeneralError);
            }
        }

        protected override void HandleNotificationsUpdated(int count) => _viewModel.NotificationsCount = count;
    }
}
