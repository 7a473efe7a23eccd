/*
 * Supplies the notifications screen: bell notifications in pages of 20, match invitations with
 * per-user button flags, and seasons with a chosen current season. Accept, reject, start and read
 * marking are forwarded to the notification service. Invitations and seasons are replaced as whole
 * collections, while notification pages after the first are appended. The inherited
 * NotificationsCount is adjusted locally after each read mark.
 */
using System.Collections.ObjectModel;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;
public class NotificationsViewModel : BaseViewModel
{
    private ObservableCollection<BellNotificationModel> _notificationCollection =
        new ObservableCollection<BellNotificationModel>();
    private ObservableCollection<MatchInvitation> _matchInvitationsCollection =
        new ObservableCollection<MatchInvitation>();
    private ObservableCollection<Season> _seasonsCollection =
        new ObservableCollection<Season>();

    private readonly INotificationService _notificationService;
    private readonly IUserService _userService;
    private readonly IMatchesService _matchesService;

    public ObservableCollection<BellNotificationModel> Notifications
    {
        get => _notificationCollection;
        set
        {
            _notificationCollection = value;
            NotifyPropertyChanged(nameof(Notifications));
        }
    }

    public ObservableCollection<MatchInvitation> MatchInvitations
    {
        get => _matchInvitationsCollection;
        set
        {
            _matchInvitationsCollection = value;
            NotifyPropertyChanged(nameof(MatchInvitations));
        }
    }

    public ObservableCollection<Season> Seasons
    {
        get => _seasonsCollection;
        set
        {
            _seasonsCollection = value;
            NotifyPropertyChanged(nameof(Seasons));
        }
    }


    public NotificationsViewModel(
            INotificationService notificationService,
            IPlayerService playerService,
            IUserService userService,
            IMatchesService matchesService
        ) : base(playerService, notificationService)
    {
        _notificationService = notificationService;
        _userService = userService;
        _matchesService = matchesService;
    }

    public async Task GetMatchInvitations()
    {
        var matchNotifications = await _notificationService.GetMatchNotifications();
        MatchInvitations = new ObservableCollection<MatchInvitation>(matchNotifications);
        foreach (var matchInvitation in MatchInvitations)
        {
            // Accept is offered when the current user is listed but has not accepted yet, or is
            // not listed at all.
            matchInvitation.ShowAccept = matchInvitation.Players.Any(x => x.IdPlayer == _userService.CurrentUser.IdPlayer && !x.Accepted) || !matchInvitation.Players.Any(x => x.IdPlayer == _userService.CurrentUser.IdPlayer);
            // Reject is offered only once the current user has accepted.
            matchInvitation.ShowReject = matchInvitation.Players.Any(x => x.IdPlayer == _userService.CurrentUser.IdPlayer && x.Accepted);
            // Only the player who created the invitation can start it, and only when exactly four
            // listed players have accepted.
            matchInvitation.CanStart = matchInvitation.IdPlayer == _userService.CurrentUser.IdPlayer && matchInvitation.Players.Count(x => x.Accepted == true) == 4;
        }
    }

    /// <summary>
    /// Page 0 replaces the collection and later pages append to it. The return is false once a page
    /// comes back empty, which tells the caller there is nothing more to load.
    /// </summary>
    public async Task<bool> GetNotifications(int page = 0)
    {
        if (page == 0)
        {
            Notifications = new ObservableCollection<BellNotificationModel>();
        }
        var notifications = await _notificationService.GetNotifications(page, 20);
        foreach (var notification in notifications)
        {
            Notifications.Add(notification);
        }
        return notifications.Any();
    }

    public void CreateMatch(CreateMatchModel createMatchModel) => CreateMatchBase(createMatchModel);
    public async Task AcceptInvitation(MatchInvitation matchInvitation) => await _notificationService.AcceptInvitation(matchInvitation);
    public async Task RejectInvitation(MatchInvitation matchInvitation) => await _notificationService.RejectInvitation(matchInvitation);
    public async Task StartInvitation(MatchInvitation matchInvitation) => await _notificationService.StartInvitation(matchInvitation);

    public async Task GetSeasons()
    {
        var seasonCollection = await _matchesService.GetSeasons();
        Seasons = new ObservableCollection<Season>(seasonCollection.Values);
        // GetStoredCurrentSeason and CurrentSeason come from the base class.
        var currSeason = GetStoredCurrentSeason();
        // A stored season wins and is matched by Id among the fetched ones. If none matches, or
        // with nothing stored, the server's current season is used, then the first
        // one.
        CurrentSeason = currSeason != null ? seasonCollection.Values.FirstOrDefault(x => x.Id == currSeason.Id) ?? seasonCollection.Current ?? seasonCollection.Values.FirstOrDefault() : seasonCollection.Current != null ? seasonCollection.Current : seasonCollection.Values.FirstOrDefault();
    }

    public async Task MarkNotificationAsRead(string id, string connectionId)
    {
        await _notificationService.MarkAsRead(id, connectionId);
        // The count is lowered locally by one after the server call instead of being fetched
        // again.
        NotificationsCount--;
    }

    public async Task MarkAllAsRead(string connectionId)
    {
        await _notificationService.MarkAllAsRead(connectionId);
        // After the server marks everything read, the local count is set straight to 0.
        NotificationsCount = 0;
    }


}
