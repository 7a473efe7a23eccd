/*
 * Holds a match recorded on the device as a tree: the match owns both teams' player lists and its
 * sets, and each set owns its two team line-ups with their scores and its goals. A goal names its
 * scorer only by IdPlayer. Every time is a DateTimeOffset, so it keeps its offset, and EndedAt is
 * nullable.
 */
using System.Text.Json.Serialization;

namespace Norlatia.Models.Dto;

/// <summary>A match being played on the device, sent whole to the server when it ends.</summary>
public class CreateMatchModel
{
    public string UniqueId { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset StartedAt { get; set; }
    public DateTimeOffset? EndedAt { get; set; }
    public int ElapsedSeconds { get; set; }
    public List<MatchPlayer> TeamA { get; set; } = new();
    public List<MatchPlayer> TeamB { get; set; } = new();
    public List<MatchSet> Sets { get; set; } = new();
    /// <summary>
    /// Counts the sets for display only and is not serialized; a null Sets list gives 0.
    /// </summary>
    [JsonIgnore] public int SetCount => Sets?.Count ?? 0;
}

public class MatchPlayer
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = "";
}

public class MatchSet
{
    public DateTimeOffset CreatedAt { get; set; }
    public int ElapsedSeconds { get; set; }
    public MatchSetTeam TeamA { get; set; } = new();
    public MatchSetTeam TeamB { get; set; } = new();
    public List<MatchSetGoal> Goals { get; set; } = new();
}

public class MatchSetTeam
{
    public MatchPlayer Offense { get; set; }
    public MatchPlayer Defense { get; set; }
    public int Score { get; set; }
}

public class MatchSetGoal
{
    public int IdPlayer { get; set; }
    public int ElapsedSeconds { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
