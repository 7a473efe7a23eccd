/*
 * Backs a single match's page: it loads one match, prepares its sets and goals for display, and
 * sends comments and emoji reactions for it. Match must be set before OnAppearing, SendComment or
 * the context loaders run, since they read or write through it. OnAppearing builds a fresh copy
 * with derived goal data, comments and emojis, then swaps it in whole. FillCustomProperties works
 * out per-goal labels and running scores from each set's player ids. The three visibility flags
 * say which section is shown, starting with details.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace RalbeVik.ViewModels;

public class MatchDetailViewModel : BaseViewModel
{
    private GetMatchDto _match;
    private readonly IMatchesService _matchesService;
    /// <summary>
    /// The comment draft starts as empty strings rather than null, so SendComment passes empty
    /// strings when nothing was entered.
    /// </summary>
    private string _text = "";
    private string _imageUrl = "";
    private bool _isDetailsVisible = true;
    private bool _isCommentsVisible;
    private bool _isTrophiesVisible;

    public GetMatchDto Match
    {
        get => _match;
        set
        {
            _match = value;
            NotifyPropertyChanged(nameof(Match));
        }
    }

    public string Text
    {
        get => _text;
        set
        {
            _text = value;
            NotifyPropertyChanged(nameof(Text));
        }
    }

    public string ImageUrl
    {
        get => _imageUrl;
        set
        {
            _imageUrl = value;
            NotifyPropertyChanged(nameof(ImageUrl));
        }
    }

    public bool IsDetailsVisible
    {
        get => _isDetailsVisible;
        set
        {
            _isDetailsVisible = value;
            NotifyPropertyChanged(nameof(IsDetailsVisible));
        }
    }

    public bool IsCommentsVisible
    {
        get => _isCommentsVisible;
        set
        {
            _isCommentsVisible = value;
            NotifyPropertyChanged(nameof(IsCommentsVisible));
        }
    }

    public bool IsTrophiesVisible
    {
        get => _isTrophiesVisible;
        set
        {
            _isTrophiesVisible = value;
            NotifyPropertyChanged(nameof(IsTrophiesVisible));
        }
    }


    public MatchDetailViewModel(
        IMatchesService matchesService,
        IPlayerService playerService,
        INotificationService notificationService) : base(playerService, notificationService)
    {
        _matchesService = matchesService;
    }

    public async Task GetMatch(int id)
    {
        // Loads the raw match only; no set numbers, scores, comments or emojis are filled here,
        // unlike OnAppearing.
        Match = await _matchesService.GetMatch(id);
    }

    public async Task SendComment()
    {
        // Sends the current Text and ImageUrl, which are not cleared afterwards.
        await _matchesService.SendComment(Text, Match.Id, ImageUrl);
    }

    public async Task GiveThumbsUp(int id)
    {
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
        // Match must already be loaded; the result is stored on it without raising PropertyChanged
        // for Match.
        Match.EmojiesContext = await _matchesService.GetMatchEmojies(matchId);
    }

    public async Task GetMatchComments(int matchId)
    {
        Match.CommentsContext = await _matchesService.GetMatchComments(matchId);
    }

    /// <summary>
    /// Reloads the match shown, with its comments and emojis, each time its page appears.
    /// </summary>
    public async Task OnAppearing()
    {
        // The id comes from the match already shown, so Match has to be set before the page
        // appears.
        var id = Match.Id;
        var match = await _matchesService.GetMatch(id);
        FillCustomProperties(match);
        match.CommentsContext = await _matchesService.GetMatchComments(id);
        match.EmojiesContext = await _matchesService.GetMatchEmojies(id);
        // The new object is completed before it is assigned, so the page gets one change
        // notification with comments, emojis and derived values already filled.
        Match = match;
    }

    public void FillCustomProperties(GetMatchDto matchModel)
    {
        // Sets and goals are walked in their stored order, which defines the set numbers and the
        // running scores.
        foreach (var set in matchModel.Sets)
        {
            // 1-based position, so the first set gets 1.
            set.SetNumber = matchModel.Sets.ToList().IndexOf(set) + 1;
            // A goal counts for team A when its scorer is team A's offense or defense player, and
            // likewise for team B; a scorer in neither role counts for no team.
            var teamAScorers = set.Goals.Where(goal => goal.IdPlayer == set.IdPlayerTeamAOffense || goal.IdPlayer == set.IdPlayerTeamADefense).ToList();
            var teamBScorers = set.Goals.Where(goal => goal.IdPlayer == set.IdPlayerTeamBOffense || goal.IdPlayer == set.IdPlayerTeamBDefense).ToList();
            foreach (var goal in set.Goals)
            {
                // Each scorer is expected to be in matchModel.Players, since DisplayName is read
                // from the entry found.
                goal.PlayerDisplayName = matchModel.Players.FirstOrDefault(x => x.IdPlayer == goal.IdPlayer).DisplayName;
                goal.IsTeamAGoal = teamAScorers.Any(x => x.Id == goal.Id);
                // Offense depends on the scorer's role in this set, whichever team they are on.
                goal.IsOffense = goal.IdPlayer == set.IdPlayerTeamBOffense || goal.IdPlayer == set.IdPlayerTeamAOffense;
                // Running score within the set: each team's goals up to this one. With goals A, B,
                // A the third goal has TeamAScore 2 and TeamBScore 1.
                goal.TeamAScore = teamAScorers.Count(x => set.Goals.IndexOf(x) <= set.Goals.IndexOf(goal));
                goal.TeamBScore = teamBScorers.Count(x => set.Goals.IndexOf(x) <= set.Goals.IndexOf(goal));
            }
        }
    }
}
