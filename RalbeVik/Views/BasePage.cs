/*
 * Abstract base for the app's pages. Each time a page appears it builds a new SignalR hub
 * connection that carries the stored access token and routes four server events to virtual hooks,
 * which subclasses override. It also holds the shared sign-in check, a loading popup, logout, and
 * reading the cached user from preferences. It provides the bottom menu for XAML pages through tap
 * handlers and for code-built pages through CreateBottomMenu and SetContentWithMenu, along with
 * small binding helpers. Menu navigation removes the first page of the target type from the stack
 * before pushing a new instance.
 */
using CommunityToolkit.Maui.Views;
using Norlatia.Localization;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace RalbeVik.Views
{
    public abstract class BasePage : ContentPage
    {
        #region PAGE FIELDS

        private LoadingPopup loading;
        /// <summary>
        /// Static, so the flag is shared by every page: while one page's popup is open, ShowLoading
        /// on any page does nothing, and only the page holding that popup clears the flag in
        /// HideLoading.
        /// </summary>
        private static bool _isLoading;
        protected bool _signed;
        protected Microsoft.AspNetCore.SignalR.Client.HubConnection _hubConnection;
        /// <summary>
        /// Starts true, and AddMatchClicked sets it back to true after creating a match.
        /// </summary>
        protected bool _loadData = true;
        private IUserService _userService;

        #endregion
        
        public BasePage() 
        {
            _userService = MauiProgram.Services.GetService<IUserService>();
        }

        /// <summary>
        /// The default hooks ignore the events; their parameters follow the order of the hub
        /// event's arguments registered in OnAppearing.
        /// </summary>
        protected virtual void HandleEmojiReceived(int matchId, int playerId, string type, int count) { }
        protected virtual void HandleMessageReceived(int matchId, int playerId, int count) { }
        protected virtual void HandleNotificationsUpdated(int count) { }
        protected virtual void HandleMatchInvitationsUpdated(object invitations) { }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The token is read once per appearance and captured by the provider below, so
            // automatic reconnects reuse this value until the page appears again.
            var token = await SecureStorage.Default.GetAsync("access_token");
            // A new connection is built on every appearance; the previous one is disposed after
            // being stopped.
            if (_hubConnection != null)
            {
                await _hubConnection.DisposeAsync();
            }
            _hubConnection = new HubConnectionBuilder()
            .WithUrl(Preferences.Default.Get("hub", "https://api.example/signalr/notifications"), options =>
            {
                options.AccessTokenProvider = () => Task.FromResult(token);

            }).WithAutomaticReconnect().Build();

            // The generic arguments must match the payload the server sends for each event name
            // for the handler to be invoked.
            _hubConnection.On<int, int, int>("onMatchCommentAdded", HandleMessageReceived);
            _hubConnection.On<int, int, string, int>("onMatchEmojiAdded", HandleEmojiReceived);
            _hubConnection.On<int>("onUpdateBellNotifications", HandleNotificationsUpdated);
            _hubConnection.On<object>("onMatchInviteChange", HandleMatchInvitationsUpdated);

            // A newly built connection starts Disconnected; a failed start is swallowed, leaving
            // the page without live updates until its next appearance.
            if (_hubConnection.State == HubConnectionState.Disconnected)
            {
                try
                {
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
            // The check and the popup run inside the dispatched action, so showing the popup and
            // setting the flag both happen on the UI thread.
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
                        // Requires both the shared flag and this page's own popup, so a page that
                        // never showed the popup cannot close another page's.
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
            // After signing out, any dashboard already in the stack is removed and a new one is
            // pushed.
            _userService.Logout();

            RemoveNavigationPage(typeof(DashboardView), true);
            await this.Navigation.PushAsync(new DashboardView());
        }

        protected CurrentUserDto GetLoggedUser()
        {
            // The cached user is stored as JSON under "loggedUser"; a missing, empty or whitespace
            // value yields null rather than a deserialized object.
            var userDto = Preferences.Get("loggedUser", null);
            if (!string.IsNullOrWhiteSpace(userDto))
            {
                return JsonSerializer.Deserialize<CurrentUserDto>(userDto);
            }
            
            return null;
        }

        #region BOTTOM MENU

        /// <summary>
        /// The bottom menu of the pages that show it; the entry of the page that is shown does
        /// nothing. The new-match button offers the players and opens the match once the popup
        /// closes with one; the page's view model stores it.
        /// </summary>
        protected async void DashboardClicked(object sender, TappedEventArgs e)
        {
            if (this is DashboardView) return;
            RemoveNavigationPage(typeof(DashboardView), true);
            await Navigation.PushAsync(new DashboardView());
        }

        protected async void StatsClicked(object sender, TappedEventArgs e)
        {
            if (this is StatView) return;
            RemoveNavigationPage(typeof(StatView), true);
            await Navigation.PushAsync(new StatView());
        }

        protected async void TrophiesClicked(object sender, TappedEventArgs e)
        {
            if (this is TrophyView) return;
            RemoveNavigationPage(typeof(TrophyView), true);
            await Navigation.PushAsync(new TrophyView());
        }

        protected async void NotificationsClicked(object sender, TappedEventArgs e)
        {
            if (this is NotificationsView) return;
            RemoveNavigationPage(typeof(NotificationsView), true);
            await Navigation.PushAsync(new NotificationsView());
        }

        protected async void AddMatchClicked(object sender, TappedEventArgs e)
        {
            try
            {
                // Every view model behind a page with the menu has its own CreateMatch.
                var viewModel = (dynamic)BindingContext;
                // The cast requires a BaseViewModel binding context; if it fails, the catch below
                // shows the general error toast.
                var popup = new PlayMatchSelectionPopup(await ((ViewModels.BaseViewModel)viewModel).GetPlayers());
                // Subscribed before the popup is shown so the close result is always handled; a
                // close without a CreateMatchModel does nothing.
                popup.Closed += async (s, args) =>
                {
                    if (args.Result is CreateMatchModel match)
                    {
                        // Resolved at run time on the dynamic view model; this handler runs when
                        // the popup closes, after the surrounding try has already finished.
                        viewModel.CreateMatch(match);
                        _loadData = true;
                        RemoveNavigationPage(typeof(MatchInProgressView), true);
                        await Navigation.PushAsync(new MatchInProgressView());
                    }
                };
                this.ShowPopup(popup);
            }
            catch (Exception)
            {
                await Norlatia.Services.ToastService.ShowAlert(Norlatia.Localization.AppLocalization.GeneralError);
            }
        }

        #endregion

        /// <summary>
        /// The bottom menu of the pages built in code, bound to the page's view model.
        /// </summary>
        protected Grid CreateBottomMenu()
        {
            var menu = new Grid { Style = (Style)Application.Current.Resources["GridMenu"], Padding = new Thickness(0, 5) };
            // The two arrays are parallel: column i gets texts[i] and handlers[i], with "+" in the
            // middle column opening the new-match popup.
            EventHandler<TappedEventArgs>[] handlers = { DashboardClicked, StatsClicked, AddMatchClicked, TrophiesClicked, NotificationsClicked };
            string[] texts = { AppLocalization.Dashboard, AppLocalization.Stats, "+", AppLocalization.Trophies, AppLocalization.Notifications };
            for (int i = 0; i < handlers.Length; i++)
            {
                menu.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                var item = new Label { Text = texts[i], HorizontalTextAlignment = TextAlignment.Center };
                var tap = new TapGestureRecognizer();
                tap.Tapped += handlers[i];
                item.GestureRecognizers.Add(tap);
                menu.Add(item, i);
            }
            // The badge sits at the end of the Notifications column; its text and visibility bind
            // to NotificationsCount, and visibility goes through LongToBoolConverter.
            var badge = new Label { HorizontalOptions = LayoutOptions.End, TextColor = (Color)Application.Current.Resources["Primary"] };
            badge.SetBinding(Label.TextProperty, "NotificationsCount");
            badge.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotificationsCount", converter: new Converters.LongToBoolConverter()));
            menu.Add(badge, 4);
            return menu;
        }

        /// <summary>
        /// A page built in code: its content above the bottom menu.
        /// </summary>
        protected void SetContentWithMenu(View content)
        {
            // The content row takes all remaining space, and the menu row has a fixed height of
            // 50.
            var root = new Grid { RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(50)) } };
            root.Add(new ScrollView { Content = content }, 0, 0);
            root.Add(CreateBottomMenu(), 0, 1);
            Content = root;
        }

        /// <summary>
        /// Runs a page's action; a failure shows the general error.
        /// </summary>
        protected static async Task Run(Func<Task> action)
        {
            // Any exception from the action is caught and reported only through the toast, so
            // callers never see it.
            try
            {
                await action();
            }
            catch (Exception)
            {
                await Norlatia.Services.ToastService.ShowAlert(AppLocalization.GeneralError);
            }
        }

        /// <summary>
        /// The optional format is a standard .NET string format; for example, "{0} pts" shows 12 as
        /// "12 pts".
        /// </summary>
        protected static Label BoundLabel(string path, string format = null)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            return label;
        }

        /// <summary>
        /// When visiblePath is null the button stays visible; otherwise IsVisible follows that
        /// bound property.
        /// </summary>
        protected static Button ActionButton(string text, EventHandler clicked, string visiblePath = null)
        {
            var button = new Button { Text = text };
            button.Clicked += clicked;
            if (visiblePath != null)
            {
                button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
            }
            return button;
        }

        protected void RemoveNavigationPage(Type t, bool removeFromStack = false)
        {
            // With the default false nothing is removed; otherwise only the first page whose exact
            // type equals t is removed, and subclasses of t do not match.
            if (removeFromStack)
            {
                var page = this.Navigation.NavigationStack.FirstOrDefault(x => x.GetType() == t);
                if (page != null)
                {
                    this.Navigation.RemovePage(page);
                }
            }
        }
    }
}
