/*
 * Shared base for the view models: each bound property setter raises PropertyChanged, and the
 * class holds state used across screens. Each assignment to CurrentSeason writes the season to
 * Preferences as JSON, and GetStoredCurrentSeason reads it back, so the choice outlives the
 * instance. Players and the notification count come from the injected services and are kept on the
 * instance. CreateMatchBase seeds a new match with its first set and saves the draft to
 * Preferences.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using System.Text.Json;
using System.Linq;
using Microsoft.Maui.Storage;

namespace RalbeVik.ViewModels;

public abstract class BaseViewModel : INotifyPropertyChanged
{

    private bool _loading;
    private bool _loggedIn;
    private Season _currentSeason;
    protected IPlayerService _playerService;
    private readonly INotificationService _notificationService;
    private long _notificationsCount;

    public bool Loading
    {
        get => _loading;
        set
        {
            _loading = value;
            NotifyPropertyChanged(nameof(Loading));
        }
    }


    public bool LoggedIn
    {
        get => _loggedIn;
        set
        {
            _loggedIn = value;
            NotifyPropertyChanged(nameof(LoggedIn));
        }
    }

    public Season CurrentSeason
    {
        get => _currentSeason;
        set
        {
            _currentSeason = value;
            NotifyPropertyChanged(nameof(CurrentSeason));
            // Runs on every assignment, null included, so the stored text always matches the last
            // value; a null season is stored as JSON null and reads back as null.
            Preferences.Set("currentSeason", JsonSerializer.Serialize(value));
        }
    }

    public long NotificationsCount
    {
        get => _notificationsCount;
        set
        {
            _notificationsCount = value;
            NotifyPropertyChanged(nameof(NotificationsCount));
        }
    }

    /// <summary>
    /// Plain auto-property, so assigning it, as GetPlayers does, raises no PropertyChanged, unlike
    /// the properties above.
    /// </summary>
    public IEnumerable<PlayerDto> Players { get; set; }

    public BaseViewModel(IPlayerService playerService, INotificationService notificationService)
    {
        _playerService = playerService;
        _notificationService = notificationService;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The setters pass the name explicitly; when a caller omits it, CallerMemberName supplies the
    /// calling member's name.
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public async Task<IEnumerable<PlayerDto>> GetPlayers()
    {
        Players = await _playerService.GetPlayers();
        return Players;
    }

    protected Season? GetStoredCurrentSeason()
    {
        // Null when no season has been stored yet; otherwise it is the JSON written by the
        // CurrentSeason setter.
        var currSeasonStr = Preferences.Get("currentSeason", null);
        Season? currSeason = currSeasonStr != null ? JsonSerializer.Deserialize<Season>(currSeasonStr) : null;
        return currSeason;
    }

    protected void CreateMatchBase(CreateMatchModel createMatchModel)
    {
        // Only a match with no sets is seeded; one that already has sets is neither changed nor
        // saved again.
        if (createMatchModel.Sets is null || !createMatchModel.Sets.Any())
        {
            // Each team's first player plays offense and its last plays defense: TeamA [p1, p2]
            // gives p1 offense and p2 defense, a one-player team fills both roles with that
            // player, and an empty team gets default values.
            var matchSet = new MatchSet()
            {
                CreatedAt = DateTimeOffset.Now,
                TeamA = new MatchSetTeam()
                {
                    Offense = createMatchModel.TeamA.FirstOrDefault(),
                    Defense = createMatchModel.TeamA.LastOrDefault()
                },
                TeamB = new MatchSetTeam()
                {
                    Offense = createMatchModel.TeamB.FirstOrDefault(),
                    Defense = createMatchModel.TeamB.LastOrDefault()
                },
            };

            // The check above also lets a null Sets through, so the list is created before the set
            // is added.
            createMatchModel.Sets ??= new List<MatchSet>();
            createMatchModel.Sets.Add(matchSet);

            createMatchModel.CreatedAt = DateTimeOffset.Now;

            Preferences.Set("currentMatch", JsonSerializer.Serialize(createMatchModel));
        }
    }

    public async Task<long> GetNotificationsCount()
    {
        var notificationsCount = await _notificationService.GetNotificationsCount();
        // The property is updated, which notifies bindings, before the count is returned to the
        // caller.
        NotificationsCount = notificationsCount;
        return notificationsCount;
    }
}
