/*
 * Backs the dashboard: it loads the season list, picks the active season, then loads that season's
 * matches page by page and its main scoreboard. The inherited CurrentSeason is the filter passed
 * to both the match and scoreboard services, and until GetSeasons sets it they receive a null
 * season id. Loaded match rows can be given their emojis and comments in place. Emoji reactions
 * are sent without reloading anything.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;

public class DashboardViewModel : BaseViewModel
{
    /// <summary>
    /// Starts empty so the view has a collection before the first load; GetMatches replaces it when
    /// asked for page 0.
    /// </summary>
    private ObservableCollection<GetMatchDto> _matchesCollection = new ObservableCollection<GetMatchDto>();
    private readonly IMatchesService _matchesService;
    private readonly IScoreboardsService _scoreboardsService;

    private ObservableCollection<Season> _seasonsCollection = new ObservableCollection<Season>();

    public ObservableCollection<GetMatchDto> Matches
    {
        get => _matchesCollection;
        set
        {
            _matchesCollection = value;
            NotifyPropertyChanged(nameof(Matches));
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

    private IEnumerable<MainScoreboardItemDto> _scoreboardsDto;

    public IEnumerable<MainScoreboardItemDto> Scoreboard
    {
        get => _scoreboardsDto;
        set
        {
            _scoreboardsDto = value;
            NotifyPropertyChanged(nameof(Scoreboard));
        }
    }

    public DashboardViewModel(
        IMatchesService matchesService,
        IPlayerService playerService,
        IScoreboardsService scoreboardsService,
        INotificationService notificationService) : base(playerService, notificationService)
    {

        _matchesService = matchesService;
        _scoreboardsService = scoreboardsService;
    }

    public async Task GetSeasons()
    {
        var seasons = await _matchesService.GetSeasons();
        // The collection is replaced rather than refilled, which raises one PropertyChanged for
        // Seasons.
        Seasons = new ObservableCollection<Season>(seasons.Values);
        var currSeason = GetStoredCurrentSeason();
        // A stored season is looked up by Id in the fresh list, falling back to seasons.Current
        // and then the first season; with nothing stored it is Current, then the first. For
        // example, stored Id 3 missing from seasons 4 and 5 with Current 5 gives 5. An empty list
        // with no Current gives null. The assignment also stores the choice again.
        CurrentSeason = currSeason != null ? seasons.Values.FirstOrDefault(x=>x.Id == currSeason.Id) ?? seasons.Current ?? seasons.Values.FirstOrDefault() : seasons.Current != null ? seasons.Current : seasons.Values.FirstOrDefault();
    }

    public async Task<bool> GetMatches(int page = 0)
    {
        // Page 0 starts a fresh list, which drops matches of a previously selected season; any
        // other page appends.
        if (page == 0)
        {
            Matches = new ObservableCollection<GetMatchDto>();
        }

        // Pages hold 20 matches each. A page goes into the collection it was asked for, so a
        // reload that starts meanwhile (a season picked while loading) doesn't get it twice.
        var matches = Matches;
        var getMatches = await _matchesService.GetMatches(20, CurrentSeason?.Id, page);

        foreach (var match in getMatches.Values)
        {
            matches.Add(match);
        }

        // True when the page held any match, so a caller can keep asking for the next page until
        // an empty one comes back.
        return getMatches.Values.Any();

    }

    public async Task GetScoreboard()
    {
        var scoreboard = await _scoreboardsService.GetMainScoreboardAsync(CurrentSeason?.Id);
        // Rows with the higher Qualifies value come first, each group ordered by ascending
        // Position; for example, qualifying positions 3 and 1 plus non-qualifying 2 give the order
        // 1, 3, 2.
        Scoreboard = scoreboard
        .OrderByDescending(x => x.Qualifies)
        .ThenBy(x => x.Position)
        .ToList();
    }


    public async Task GiveThumbsUp(int id)
    {
        // Only sends the reaction; emoji data on loaded rows stays as it was until GetMatchEmojies
        // is called.
        await _matchesService.GiveEmoji(id, MatchEmojiType.THUMBS_UP);
    }

    public async Task GiveThumbsDown(int id)
    {
        await _matchesService.GiveEmoji(id, MatchEmojiType.THUMBS_DOWN);
    }

    public void CreateMatch(CreateMatchModel createMatchModel)
    {
        base.CreateMatchBase(createMatchModel);
    }

    public async Task GetMatchEmojies(int matchId)
    {
        // Only matches already in the loaded list are filled in; an id not present fetches
        // nothing.
        var match = Matches.FirstOrDefault(x => x.Id == matchId);
        if (match is not null)
        {
            // The context is set on the existing item, so neither Matches nor its collection
            // raises a change here.
            match.EmojiesContext = await _matchesService.GetMatchEmojies(matchId);
        }
    }

    public async Task GetMatchComments(int matchId)
    {
        var match = Matches.FirstOrDefault(x => x.Id == matchId);
        if (match is not null)
        {
            match.CommentsContext = await _matchesService.GetMatchComments(matchId);
        }
    }
}
