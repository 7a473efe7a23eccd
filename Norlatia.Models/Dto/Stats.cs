/*
 * Describes the scoreboard rows, season totals, per-player statistics and trophy counts read from
 * the server. The JsonIgnore members are computed or set on the client for display. They cover
 * movement against the last position, a position label, a medal image and the with/against
 * win-rate strings. EloScoreboardDto extends the offense/defense row with Elo points.
 */
using System.Text.Json.Serialization;

namespace Norlatia.Models.Dto;

public class MainScoreboardItemDto
{
    /// <summary>The player's id.</summary>
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int Position { get; set; }
    /// <summary>
    /// Nullable; HasLastPosition is true only when it holds a value.
    /// </summary>
    public int? LastPosition { get; set; }
    public int MatchCount { get; set; }
    public double Score { get; set; }
    public bool Qualifies { get; set; }
    [JsonIgnore] public bool HasLastPosition => LastPosition.HasValue;
    /// <summary>
    /// Compares the numbers as they are: last 5 and now 3 gives true, last 3 and now 5 gives false.
    /// With a null LastPosition the lifted comparison is false.
    /// </summary>
    [JsonIgnore] public bool LastHigherPosition => LastPosition > Position;
    /// <summary>
    /// Not sent by the server; the client fills it in.
    /// </summary>
    [JsonIgnore] public ImageSource? MedalSource { get; set; }
}

public class OffenseDefenseScoreboardDto
{
    public int Id { get; set; }
    public string DisplayName { get; set; } = "";
    public int Position { get; set; }
    public int TotalSets { get; set; }
    public double AvgGoals { get; set; }
    /// <summary>
    /// Position 3 shows as "3.".
    /// </summary>
    [JsonIgnore] public string PositionText => $"{Position}.";
    [JsonIgnore] public ImageSource? MedalSource { get; set; }
}

/// <summary>
/// Inherits every offense/defense column, including the client-side PositionText and MedalSource.
/// </summary>
public class EloScoreboardDto : OffenseDefenseScoreboardDto
{
    public int EloPoints { get; set; }
}

public class MainScoreboardItemDtoArrayResult { public List<MainScoreboardItemDto> Values { get; set; } = new(); }
public class OffenseDefenseScoreboardDtoArrayResult { public List<OffenseDefenseScoreboardDto> Values { get; set; } = new(); }
public class EloScoreboardDtoArrayResult { public List<EloScoreboardDto> Values { get; set; } = new(); }

public class MainSeasonStatsDto
{
    public int MatchCount { get; set; }
    public int SetCount { get; set; }
    public int GoalCount { get; set; }
    public int PlayerCount { get; set; }
    public double GoalsPerSet { get; set; }
}

public class PlayerStats
{
    public int IdPlayer { get; set; }
    public string DisplayName { get; set; } = "";
    public int Level { get; set; }
    public int MatchCount { get; set; }
    public int WinCount { get; set; }
    public int TenToZeroWins { get; set; }
    public int TenToZeroLosts { get; set; }
    public int TenToNineWins { get; set; }
    public int TenToNineLosts { get; set; }
    public int GoalCount { get; set; }
    public double GoalsPerMatch { get; set; }
    public int GoalAllowedCount { get; set; }
    public double GoalsAllowedPerMatch { get; set; }
    public int DefenceWins { get; set; }
    public int OffenseWins { get; set; }
    public List<PlayerStatsWinRate> WinRate { get; set; } = new();
}

public class PlayerStatsWinRate
{
    public int IdPlayer { get; set; }
    public string DisplayName { get; set; } = "";
    public int WithWinCount { get; set; }
    public int WithMatchCount { get; set; }
    /// <summary>
    /// Percentages arrive from the server as whole numbers and are not recomputed from the counts
    /// here.
    /// </summary>
    public int WithWinPercent { get; set; }
    public int AgainstWinCount { get; set; }
    public int AgainstMatchCount { get; set; }
    public int AgainstWinPercent { get; set; }
    /// <summary>
    /// Joins the count, total and percent, e.g. 7 wins in 10 matches at 70 gives "7/10 (70%)".
    /// </summary>
    [JsonIgnore] public string With => $"{WithWinCount}/{WithMatchCount} ({WithWinPercent}%)";
    [JsonIgnore] public string Against => $"{AgainstWinCount}/{AgainstMatchCount} ({AgainstWinPercent}%)";
}

public class AchievementCollectionItemModel
{
    public int IdPlayer { get; set; }
    public string PlayerDisplayName { get; set; } = "";
    public int GoldTrophyCount { get; set; }
    public int SilverTrophyCount { get; set; }
    public int BronzeTrophyCount { get; set; }
}

public class PlayerAchievementModel
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>
    /// A plain string here, unlike the numeric Level of PlayerStats.
    /// </summary>
    public string Level { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
}
