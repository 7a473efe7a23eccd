using CommunityToolkit.Maui.Views;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace RalbeVik.Views
{
    /// <summary>
    /// Shared base for pages: loading popup, logout, saved user lookup and a SignalR hub for live
    /// updates.
    /// </summary>
    public abstract class BasePage : ContentPage
    {
        #region PAGE FIELDS

        private LoadingPopup loading;
        /// <summary>
        /// Static, so one popup flag is shared across all pages; a popup opened by one page blocks
        /// another page from opening its own.
        /// </summary>
        private static bool _isLoading;
        protected bool _signed;
        protected Microsoft.AspNetCore.SignalR.Client.HubConnection _hubConnection;
        protected bool _loadData = true;
        private IUserService _userService;

        #endregion
        
        public BasePage() 
        {
            _userService = MauiProgram.Services.GetService<IUserService>();
        }

        /// <summary>
        /// Overridden by pages that react to hub events; the defaults ignore them.
        /// </summary>
        protected virtual void HandleEmojiReceived(int matchId, int playerId, string type, int count) { }
        protected virtual void HandleMessageReceived(int matchId, int playerId, int count) { }
        protected virtual void HandleNotificationsUpdated(int count) { }
        protected virtual void HandleMatchInvitationsUpdated(object invitations) { }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The token is read once here and captured, so reconnects keep sending this value
            // until the page appears again.
            var token = await SecureStorage.Default.GetAsync("access_token");
            // A new connection is built on every appearance; the previous one is replaced without
            // being stopped.
            _hubConnection = new HubConnectionBuilder()
            .WithUrl("https://api.example/signalr/notifications", options =>
            {
                options.AccessTokenProvider = () => Task.FromResult(token);

            }).WithAutomaticReconnect().Build();

            // Handlers are registered before StartAsync so no message arriving right after connect
            // is missed.
            _hubConnection.On<int, int, int>("onMatchCommentAdded", HandleMessageReceived);
            _hubConnection.On<int, int, string, int>("onMatchEmojiAdded", HandleEmojiReceived);
            _hubConnection.On<int>("onUpdateBellNotifications", HandleNotificationsUpdated);
            _hubConnection.On<object>("onMatchInviteChange", HandleMatchInvitationsUpdated);

            if (_hubConnection.State == HubConnectionState.Disconnected)
            {
                try
                {
                    // Connection failures are swallowed; the page still works without live
                    // updates.
                    await _hubConnection.StartAsync();
                }
                catch (Exception) { }
            }
        }

        protected async Task CheckAuthorizedUser()
        {
            try
            {
                _signed = await _userService.InitializeUserAsync();
            }
            catch (Exception)
            {
                _signed = false;
            }
        }

        protected void ShowLoading()
        {
            // Runs on the UI thread because popups can only be shown there.
            Dispatcher.Dispatch(() =>
            {
                try
                {
                    if (!_isLoading)
                    {
                        loading = new LoadingPopup();
                        this.ShowPopup(loading);
                        _isLoading = true;
                    }
                }
                catch (Exception)
                {
                }
                return;
            });
        }

        protected void HideLoading()
        {
            try
            {
                Dispatcher.Dispatch(() =>
                {
                    try
                    {
                        // Both checks are needed: the flag is shared, but the popup reference
                        // belongs to this page.
                        if (_isLoading && loading != null)
                        {
                            loading.Close();
                            loading = null;
                            _isLoading = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return;
                });
            }
            catch (Exception)
            {
            }
        }

        protected async Task Logout()
        {
            _userService.Logout();

            // Removes the existing dashboard before pushing a fresh one, so the stack holds only
            // one.
            RemoveNavigationPage(typeof(DashboardView), true);
            await this.Navigation.PushAsync(new DashboardView());
        }

        protected CurrentUserDto GetLoggedUser()
        {
            // Returns null when nothing is saved or the value is blank.
            var userDto = Preferences.Get("loggedUser", null);
            if (!string.IsNullOrWhiteSpace(userDto))
            {
                return JsonSerializer.Deserialize<CurrentUserDto>(userDto);
            }
            
            return null;
        }

        protected void RemoveNavigationPage(Type t, bool removeFromStack = false)
        {
            if (removeFromStack)
            {
                // Only the first page of that exact type is removed.
                var page = this.Navigation.NavigationStack.FirstOrDefault(x => x.GetType() == t);
                if (page != null)
                {
                    this.Navigation.RemovePage(page);
                }
            }
        }
    }
}
