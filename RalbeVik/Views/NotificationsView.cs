/*
 * Lists bell notifications and match invitations and keeps both in step with the server. _page and
 * _loadMoreAvailable carry the paging state. Each appearance reloads from page 0, scrolling near
 * the end asks for the next page while the view model reports more, and a pushed update resets
 * paging to page 0. Taps, invitation buttons and mark-all go through Run to the view model, with
 * the hub connection id when there is one.
 */
using Microsoft.Extensions.DependencyInjection;
using Norlatia.Localization;
using Norlatia.Models.Dto;
using RalbeVik.ViewModels;

namespace RalbeVik.Views;

/// <summary>
/// The bell notifications, newest first and paged, and the match invitations below them.
/// </summary>
public class NotificationsView : BasePage
{
    private readonly NotificationsViewModel _viewModel;
    private int _page;
    private bool _loadMoreAvailable = true;

    public NotificationsView()
    {
        Title = AppLocalization.Notifications;
        _viewModel = MauiProgram.Services.GetRequiredService<NotificationsViewModel>();
        BindingContext = _viewModel;

        // With a threshold of 2, the load-more event fires once two or fewer items remain beyond
        // the last visible one.
        var notifications = new CollectionView
        {
            RemainingItemsThreshold = 2,
            ItemTemplate = new DataTemplate(() =>
            {
                var row = new VerticalStackLayout { Padding = new Thickness(5), Children = { BoundLabel("Text"), BoundLabel("CreatedAt", "{0:g}") } };
                var tap = new TapGestureRecognizer();
                tap.Tapped += Notification_Tapped;
                row.GestureRecognizers.Add(tap);
                return row;
            })
        };
        notifications.SetBinding(ItemsView.ItemsSourceProperty, "Notifications");
        notifications.RemainingItemsThresholdReached += Notifications_LoadMore;

        var invitations = new CollectionView
        {
            ItemTemplate = new DataTemplate(() => new VerticalStackLayout
            {
                Padding = new Thickness(5),
                Children =
                {
                    BoundLabel("Text"),
                    new HorizontalStackLayout
                    {
                        ActionButton("Accept", Accept_Clicked, "ShowAccept"),
                        ActionButton("Reject", Reject_Clicked, "ShowReject"),
                        ActionButton("Start", Start_Clicked, "CanStart"),
                    }
                }
            })
        };
        invitations.SetBinding(ItemsView.ItemsSourceProperty, "MatchInvitations");

        SetContentWithMenu(new VerticalStackLayout
        {
            Padding = new Thickness(10),
            Children = { ActionButton("Mark all as read", MarkAll_Clicked), notifications, invitations }
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await Run(async () =>
        {
            _page = 0;
            // GetNotifications reports whether another page may follow, and that result gates
            // further loads.
            _loadMoreAvailable = await _viewModel.GetNotifications(_page);
            await _viewModel.GetMatchInvitations();
            await _viewModel.GetNotificationsCount();
        });
    }

    private async void Notifications_LoadMore(object sender, EventArgs e)
    {
        if (_loadMoreAvailable)
        {
            // _page is increased before the call, so the first scroll load asks for page 1 after
            // the initial page 0.
            await Run(async () => _loadMoreAvailable = await _viewModel.GetNotifications(++_page));
        }
    }

    private async void Notification_Tapped(object sender, TappedEventArgs e)
    {
        // The item template sets each row's BindingContext to its BellNotificationModel, so the
        // tapped row yields the notification.
        var notification = (BellNotificationModel)((BindableObject)sender).BindingContext;
        // Only unread notifications call the server; setting IsRead afterwards keeps a second tap
        // from repeating the call.
        if (!notification.IsRead)
        {
            await Run(async () =>
            {
                await _viewModel.MarkNotificationAsRead(notification.Id, _hubConnection?.ConnectionId ?? "");
                notification.IsRead = true;
            });
        }
    }

    private async void MarkAll_Clicked(object sender, EventArgs e) => await Run(() => _viewModel.MarkAllAsRead(_hubConnection?.ConnectionId ?? ""));

    private async void Accept_Clicked(object sender, EventArgs e) => await OnInvitation(sender, _viewModel.AcceptInvitation);
    private async void Reject_Clicked(object sender, EventArgs e) => await OnInvitation(sender, _viewModel.RejectInvitation);
    private async void Start_Clicked(object sender, EventArgs e) => await OnInvitation(sender, _viewModel.StartInvitation);

    private Task OnInvitation(object sender, Func<MatchInvitation, Task> action) => Run(async () =>
    {
        // The buttons sit in the invitation template, so their BindingContext is the row's
        // MatchInvitation.
        await action((MatchInvitation)((BindableObject)sender).BindingContext);
        // Reloading the invitations refreshes their accept, reject and start flags after the
        // action.
        await _viewModel.GetMatchInvitations();
    });

    /// <summary>
    /// Dispatch moves the update to the UI thread; the pushed count is shown directly and the list
    /// restarts at page 0.
    /// </summary>
    protected override void HandleNotificationsUpdated(int count) => Dispatcher.Dispatch(async () =>
    {
        _viewModel.NotificationsCount = count;
        await Run(async () => _loadMoreAvailable = await _viewModel.GetNotifications(_page = 0));
    });

    /// <summary>
    /// The payload is not used; the invitations are fetched again instead.
    /// </summary>
    protected override void HandleMatchInvitationsUpdated(object invitations) => Dispatcher.Dispatch(async () => await Run(_viewModel.GetMatchInvitations));
}
