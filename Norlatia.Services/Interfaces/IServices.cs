/*
 * Declares the client-side services, one interface per area: user, team, players, matches,
 * notifications, scoreboards, stats and achievements. MauiProgram registers one implementation for
 * each. IUserService and IScoreboardsService are registered as singletons and the others as
 * transient.
 */
using Norlatia.Models.Dto;

namespace Norlatia.Services.Interfaces;

public interface IUserService
{
    /// <summary>
    /// The service is a singleton, so these values are shared by every page and view model that
    /// resolves it.
    /// </summary>
    CurrentUserDto? CurrentUser { get; }
    TeamSettings? CurrentTeamSettings { get; }
    Task<bool> LoginAsync();
    Task<CurrentUserDto> GetMeAsync();
    Task<bool> InitializeUserAsync();
    void Logout();
}

public interface ITeamService
{
    /// <summary>
    /// Answers with pairs of player ids and a Difference value for the players passed in.
    /// </summary>
    Task<TeamBalanceCollectionDto> GetTeams(List<PlayerDto> playerDtos);
    Task<TeamSettings> GetTeamSettings();
}

public interface IPlayerService
{
    Task<IEnumerable<PlayerDto>> GetPlayers();
}

public interface IMatchesService
{
    Task CreateMatch(CreateMatchModel match);
    Task<GetMatchDto?> GetMatch(int id);
    Task<ICollection<GetMatchCommentDto>> GetMatchComments(int matchId);
    Task<ICollection<GetMatchEmojiDto>> GetMatchEmojies(int matchId);
    Task<MatchCollection> GetMatches(int take, int? seasonId, int page);
    Task<SeasonCollection> GetSeasons();
    Task GiveEmoji(int id, MatchEmojiType emoji);
    Task SendComment(string text, int id, string imageUrl);
}

public interface INotificationService
{
    Task AcceptInvitation(MatchInvitation invitation);
    Task<IEnumerable<MatchInvitation>> GetMatchNotifications();
    /// <summary>
    /// When a caller omits take, it defaults to 20.
    /// </summary>
    Task<IEnumerable<BellNotificationModel>> GetNotifications(int page, int take = 20);
    Task<long> GetNotificationsCount();
    /// <summary>
    /// Takes any object as the body, so the interface does not fix the invitation's shape.
    /// </summary>
    Task InviteToMatch(object model);
    Task MarkAllAsRead(string connectionId);
    Task MarkAsRead(string id, string connectionId);
    Task RejectInvitation(MatchInvitation invitation);
    Task StartInvitation(MatchInvitation invitation);
}

public interface IScoreboardsService
{
    Task<IEnumerable<MainScoreboardItemDto>> GetMainScoreboardAsync(int? season);
    Task<IEnumerable<OffenseDefenseScoreboardDto>> GetDefenseGivenScoreboardAsync(int? seasonId);
    Task<IEnumerable<OffenseDefenseScoreboardDto>> GetDefenseScoreboardAsync(int? seasonId);
    Task<IEnumerable<EloScoreboardDto>> GetEloScoreboardAsync(int? seasonId);
    Task<IEnumerable<OffenseDefenseScoreboardDto>> GetOffenseScoreboardAsync(int? seasonId);
}

public interface IStatsService
{
    Task<MainSeasonStatsDto> GetMainSeasonStats(int? seasonId);
    Task<PlayerStats> GetPlayerStats(int playerId);
}

public interface IAchievementsService
{
    Task<IEnumerable<AchievementCollectionItemModel>> GetAchievementCollection(int? seasonId);
    /// <summary>
    /// Takes a required season id, unlike GetAchievementCollection.
    /// </summary>
    Task<Dictionary<string, List<PlayerAchievementModel>>> GetPlayerAchievementCollection(int seasonId, int playerId);
}
