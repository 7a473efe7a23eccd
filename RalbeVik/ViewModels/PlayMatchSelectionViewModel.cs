/*
 * Prepares a match before play. It keeps the player list with two separate filtered copies for
 * selection and invitation, builds a two-against-two CreateMatchModel from the team service's
 * pairing, and can instead restore the match saved under "currentMatch". It can also send a match
 * invitation with free text to chosen players. Most state is exposed as properties that raise a
 * change when assigned, so the page rebinds when a whole value is replaced.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;
public class PlayMatchSelectionViewModel : BaseViewModel
{
    private ObservableCollection<PlayerDto> _playersCollection = new ObservableCollection<PlayerDto>();
    private ObservableCollection<PlayerDto> _filteredPlayersCollection = new ObservableCollection<PlayerDto>();
    private ObservableCollection<PlayerDto> _filteredInvitationPlayersCollection = new ObservableCollection<PlayerDto>();

    private readonly ITeamService _teamService;
    private readonly INotificationService _notificationService;
    private bool _allPlayersSelected;
    private bool _matchDecided;
    private bool _sendInvitation;
    private CreateMatchModel _match;
    private string _invitationText = "";
    /// <summary>
    /// Starts true and is only set to false by LoadSavedMatch when nothing is saved.
    /// </summary>
    private bool _savedMatchExists = true;
    private bool _matchFromInvitation;

    public PlayMatchSelectionViewModel(IPlayerService playerService, ITeamService teamService, INotificationService notificationService) : base(playerService, notificationService)
    {
        _playerService = playerService;
        _teamService = teamService;
        _notificationService = notificationService;
    }


    public ObservableCollection<PlayerDto> Players {
        get => _playersCollection;
        set
        {
            _playersCollection = value;
            NotifyPropertyChanged(nameof(Players));
        }
    }
    public ObservableCollection<PlayerDto> FilteredPlayers {
        get => _filteredPlayersCollection;
        set
        {
            _filteredPlayersCollection = value;
            NotifyPropertyChanged(nameof(FilteredPlayers));
        }
    }
    public ObservableCollection<PlayerDto> InvitationFilteredPlayers {
        get => _filteredInvitationPlayersCollection;
        set
        {
            _filteredInvitationPlayersCollection = value;
            NotifyPropertyChanged(nameof(InvitationFilteredPlayers));
        }
    }
    public bool AllPlayersSelected {
        get => _allPlayersSelected; 
        set {
            _allPlayersSelected = value;
            NotifyPropertyChanged(nameof(AllPlayersSelected));
        }
    }
    public bool MatchDecided { 
        get => _matchDecided;
        set
        {
            _matchDecided = value;
            NotifyPropertyChanged(nameof(MatchDecided));
        }
    }
    public bool SendInvitation
    {
        get => _sendInvitation;
        set
        {
            _sendInvitation = value;
            NotifyPropertyChanged(nameof(SendInvitation));
        }
    }
    public string InvitationText
    {
        get => _invitationText;
        set
        {
            _invitationText = value;
            NotifyPropertyChanged(nameof(InvitationText));
        }
    }

    public CreateMatchModel Match
    {
        get => _match; 
        set {
            _match = value;
            NotifyPropertyChanged(nameof(Match));
        }
        
        }
    public bool SavedMatchExists {
        get => _savedMatchExists;
        set {
            _savedMatchExists = value;
            NotifyPropertyChanged(nameof(SavedMatchExists));
        }
    }
    public bool MatchFromInvitation
    {   
        get => _matchFromInvitation;
        set
        {
            _matchFromInvitation = value;
            NotifyPropertyChanged(nameof(MatchFromInvitation));
        }
    }

    /// <summary>
    /// Players is replaced, and each player is also added to both filtered collections, which keep
    /// any items they already held.
    /// </summary>
    public void SetPlayers(IEnumerable<PlayerDto> players)
    {
        Players = new ObservableCollection<PlayerDto>(players);
        foreach (var player in Players)
        {
            FilteredPlayers.Add(player);
            InvitationFilteredPlayers.Add(player);
        }
    }

    public async Task GetTeams(List<PlayerDto> playerDtos)
    {
        // The first value returned holds team A's pair as IdPlayer1 and IdPlayer2.
        var teamACombinations = await _teamService.GetTeams(playerDtos);
        // Team A keeps the order of playerDtos, and team B gets every other id. With ids 4, 7, 9,
        // 12 and a pair of 9 and 4, team A is 4, 9 and team B is 7, 12.
        var teamAPlayerIds = playerDtos.Select(x => x.Id).Where(x => x == teamACombinations.Values.FirstOrDefault().IdPlayer1 || x == teamACombinations.Values.FirstOrDefault().IdPlayer2);
        var teamBPlayerIds = playerDtos.Select(x => x.Id).Except(new List<int> {teamACombinations.Values.FirstOrDefault().IdPlayer1, teamACombinations.Values.FirstOrDefault().IdPlayer2 } );
        // Each team needs at least two ids, or ElementAt throws. MatchInProgressViewModel later
        // puts each team's first player on offense and its last on defense.
        Match = new CreateMatchModel()
        {
            CreatedAt = DateTimeOffset.Now,
            ElapsedSeconds = 0,
            UniqueId = Guid.NewGuid().ToString(),
            TeamA = new List<MatchPlayer>()
            {
                new MatchPlayer()
                {
                    DisplayName = playerDtos.FirstOrDefault(x => x.Id == teamAPlayerIds.ElementAt(0)).FullName,
                    Id = teamAPlayerIds.ElementAt(0)
                },
                new MatchPlayer()
                {
                    DisplayName = playerDtos.FirstOrDefault(x => x.Id == teamAPlayerIds.ElementAt(1)).FullName,
                    Id = teamAPlayerIds.ElementAt(1)
                }
            },
            TeamB = new List<MatchPlayer>()
            {
                new MatchPlayer()
                {
                    DisplayName = playerDtos.FirstOrDefault(x => x.Id == teamBPlayerIds.ElementAt(0)).FullName,
                    Id = teamBPlayerIds.ElementAt(0)
                },
                new MatchPlayer()
                {
                    DisplayName = playerDtos.FirstOrDefault(x => x.Id == teamBPlayerIds.ElementAt(1)).FullName,
                    Id = teamBPlayerIds.ElementAt(1)
                }
            },
            Sets = new List<MatchSet>()
        };
    }

    /// <summary>
    /// Changes nothing itself; it only raises Match so bindings reread teams that were changed in
    /// place.
    /// </summary>
    public void TeamsSwapped()
    {
        NotifyPropertyChanged(nameof(Match));
    }

    /// <summary>
    /// Reads the key that MatchInProgressViewModel writes. A found match replaces Match and leaves
    /// SavedMatchExists as it was.
    /// </summary>
    public void LoadSavedMatch()
    {
        var currentMatch = Preferences.Get("currentMatch", null);
        if (currentMatch == null)
        {
            SavedMatchExists = false;
            return;
        }
        Match = JsonSerializer.Deserialize<CreateMatchModel>(currentMatch);
    }


    /// <summary>
    /// Sends an anonymous object with the current InvitationText and the chosen players' ids.
    /// </summary>
    public async Task SendInvitationToPlayers(List<PlayerDto> playerDtos)
    {
        await _notificationService.InviteToMatch(new
        {
            Text = InvitationText,
            PlayerIds = playerDtos.Select(x => x.Id)
        });
    }
}
