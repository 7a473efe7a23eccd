/*
 * Describes matches as the server returns them, plus the comment, emoji, season and list-wrapper
 * shapes the client sends or reads. Members marked JsonIgnore are derived on the client: team
 * scores count won sets, winners compare those counts, and the emoji and comment totals count the
 * two context collections. GetMatchDto raises PropertyChanged for those totals only when a context
 * collection is replaced. A binding to the counts therefore refreshes when a reloaded list is
 * assigned, but not when an item is added to the existing one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Norlatia.Models.Dto;

public enum MatchEmojiType { THUMBS_UP, THUMBS_DOWN }

/// <summary>
/// A match as the server returns it. Emojis and comments are reloaded into it, so their counts
/// raise PropertyChanged.
/// </summary>
public class GetMatchDto : INotifyPropertyChanged
{
    private ICollection<GetMatchEmojiDto> _emojiesContext = new List<GetMatchEmojiDto>();
    private ICollection<GetMatchCommentDto> _commentsContext = new List<GetMatchCommentDto>();

    public event PropertyChangedEventHandler? PropertyChanged;

    public int Id { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public int ElapsedSeconds { get; set; }
    public List<GetMatchPlayerDto> TeamAPlayers { get; set; } = new();
    public List<GetMatchPlayerDto> TeamBPlayers { get; set; } = new();
    public List<GetMatchSetDto> Sets { get; set; } = new();
    public List<GetMatchAchievementDto> Achievements { get; set; } = new();

    /// <summary>
    /// Replacing the list raises change events for both thumb counts, on every assignment, even of
    /// the same list.
    /// </summary>
    public ICollection<GetMatchEmojiDto> EmojiesContext
    {
        get => _emojiesContext;
        set
        {
            _emojiesContext = value;
            Notify(nameof(ThumbUpCount));
            Notify(nameof(ThumbDownCount));
        }
    }

    /// <summary>
    /// Replacing the list raises change events for Comments and CommentsCount, the two properties
    /// that read it.
    /// </summary>
    public ICollection<GetMatchCommentDto> CommentsContext
    {
        get => _commentsContext;
        set
        {
            _commentsContext = value;
            Notify(nameof(Comments));
            Notify(nameof(CommentsCount));
        }
    }

    /// <summary>
    /// Team A's players come first, then Team B's; the sequence is rebuilt on each enumeration.
    /// </summary>
    [JsonIgnore] public IEnumerable<GetMatchPlayerDto> Players => TeamAPlayers.Concat(TeamBPlayers);
    [JsonIgnore] public ICollection<GetMatchCommentDto> Comments => CommentsContext;
    /// <summary>
    /// Formats the duration as hours, minutes and seconds, e.g. 3725 seconds gives 01:02:05.
    /// </summary>
    [JsonIgnore] public string PlayingTime => TimeSpan.FromSeconds(ElapsedSeconds).ToString(@"hh\:mm\:ss");
    /// <summary>
    /// Counts sets won, not goals: sets of 10:8, 7:10 and 10:4 give Team A 2 and Team B 1, and a
    /// drawn set counts for neither team.
    /// </summary>
    [JsonIgnore] public int TeamAScore => Sets.Count(x => x.TeamAWon);
    [JsonIgnore] public int TeamBScore => Sets.Count(x => x.TeamBWon);
    /// <summary>
    /// With equal set counts, both TeamAWon and TeamBWon are false.
    /// </summary>
    [JsonIgnore] public bool TeamAWon => TeamAScore > TeamBScore;
    [JsonIgnore] public bool TeamBWon => TeamBScore > TeamAScore;
    /// <summary>
    /// A null emoji list gives 0 instead of throwing.
    /// </summary>
    [JsonIgnore] public int ThumbUpCount => EmojiesContext?.Count(x => x.Type == MatchEmojiType.THUMBS_UP) ?? 0;
    [JsonIgnore] public int ThumbDownCount => EmojiesContext?.Count(x => x.Type == MatchEmojiType.THUMBS_DOWN) ?? 0;
    [JsonIgnore] public int CommentsCount => CommentsContext?.Count ?? 0;
    [JsonIgnore] public int TrophiesCount => Achievements?.Count ?? 0;

    private void Notify([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

public class GetMatchPlayerDto
{
    public int IdPlayer { get; set; }
    public string DisplayName { get; set; } = "";
}

public class GetMatchSetDto
{
    public int IdPlayerTeamAOffense { get; set; }
    public int IdPlayerTeamADefense { get; set; }
    public int IdPlayerTeamBOffense { get; set; }
    public int IdPlayerTeamBDefense { get; set; }
    public int ScoreTeamA { get; set; }
    public int ScoreTeamB { get; set; }
    public int ElapsedSeconds { get; set; }
    public List<GetMatchSetGoalDto> Goals { get; set; } = new();
    /// <summary>
    /// Set on the client; it is neither read from nor written to JSON.
    /// </summary>
    [JsonIgnore] public int SetNumber { get; set; }
    /// <summary>
    /// A drawn set, e.g. 5:5, counts as a win for neither team.
    /// </summary>
    [JsonIgnore] public bool TeamAWon => ScoreTeamA > ScoreTeamB;
    [JsonIgnore] public bool TeamBWon => ScoreTeamB > ScoreTeamA;
    /// <summary>A set lost without a single goal.</summary>
    [JsonIgnore] public bool IsHallOfShameResult => Math.Min(ScoreTeamA, ScoreTeamB) == 0 && ScoreTeamA != ScoreTeamB;
}

public class GetMatchSetGoalDto
{
    public int Id { get; set; }
    public int IdPlayer { get; set; }
    public int ElapsedSeconds { get; set; }
    /// <summary>
    /// Converts the stored seconds, e.g. 95 becomes 1 minute 35 seconds.
    /// </summary>
    [JsonIgnore] public TimeSpan ElapsedTimeSpan => TimeSpan.FromSeconds(ElapsedSeconds);
    /// <summary>
    /// This field and the ones below are not part of the JSON; the client fills them in to describe
    /// the goal for display.
    /// </summary>
    [JsonIgnore] public string PlayerDisplayName { get; set; } = "";
    [JsonIgnore] public bool IsTeamAGoal { get; set; }
    [JsonIgnore] public bool IsOffense { get; set; }
    [JsonIgnore] public int TeamAScore { get; set; }
    [JsonIgnore] public int TeamBScore { get; set; }
}

public class GetMatchAchievementDto
{
    public int IdPlayer { get; set; }
    public string PlayerDisplayName { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
}

public class GetMatchCommentDto
{
    public int Id { get; set; }
    public int IdPlayer { get; set; }
    public string PlayerDisplayName { get; set; } = "";
    public string Text { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
}

public class GetMatchEmojiDto
{
    public int IdPlayer { get; set; }
    public MatchEmojiType Type { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public class CreateMatchCommentModel
{
    public string Text { get; set; } = "";
    public string ImageUrl { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
}

public class CreateMatchEmojiModel
{
    public MatchEmojiType Type { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

/// <summary>
/// Wrappers for list responses that arrive as an object holding a Values array.
/// </summary>
public class MatchCollection { public List<GetMatchDto> Values { get; set; } = new(); }
public class MatchCommentsCollection { public List<GetMatchCommentDto> Values { get; set; } = new(); }
public class MatchEmojiesCollection { public List<GetMatchEmojiDto> Values { get; set; } = new(); }

public class Season
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public class SeasonCollection
{
    public List<Season> Values { get; set; } = new();
    /// <summary>
    /// Nullable, so readers must handle there being no current season.
    /// </summary>
    public Season? Current { get; set; }
}
