/*
 * Maps match, comment, emoji and season operations onto REST endpoints through the shared
 * IHttpClient. Each method builds a URI from its ids and, for writes, a request model stamped with
 * the local time. It returns either the deserialized DTO or the Values of a collection wrapper.
 * Status errors and connectivity checks happen inside IHttpClient, so none are handled here.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;
public class MatchesService : IMatchesService
{
    private readonly IHttpClient _httpClient;
    private readonly IUserService _userService;

    public MatchesService(IHttpClient httpClient, IUserService userService)
    {
        _httpClient = httpClient;
        _userService = userService;
    }

    public async Task CreateMatch(CreateMatchModel match)
    {
        await _httpClient.PostAsync($"/api/matches", match);
    }

    public async Task<GetMatchDto?> GetMatch(int id)
    {
        var match = await _httpClient.GetAsync<GetMatchDto>($"/api/matches/{id}");
        return match;
    }

    public async Task<ICollection<GetMatchCommentDto>> GetMatchComments(int matchId)
    {
        // Only the wrapper's Values are returned, copied into a new list.
        var matchs = await _httpClient.GetAsync<MatchCommentsCollection>($"/api/matches/{matchId}/comments");
        return matchs.Values.ToList();
    }

    public async Task<ICollection<GetMatchEmojiDto>> GetMatchEmojies(int matchId)
    {
        var matchs = await _httpClient.GetAsync<MatchEmojiesCollection>($"/api/matches/{matchId}/emojies");
        return matchs.Values.ToList();
    }

    public async Task<MatchCollection> GetMatches(int take, int? seasonId, int page)
    {
        // Paging is zero-based: skip is take*page, so take 20 and page 2 request items 40 onward.
        // A null seasonId renders as an empty "season=" value.
        var matchs = await _httpClient.GetAsync<MatchCollection>($"api/matches?season={seasonId}&take={take}&skip={take*page}");
        return matchs;
    }

    public async Task<SeasonCollection> GetSeasons()
    {
        var seasons = await _httpClient.GetAsync<SeasonCollection>($"/api/seasons");
        return seasons;
    }

    public async Task GiveEmoji(int id, MatchEmojiType emoji)
    {
        // DateTimeOffset.Now sends the device's local time together with its UTC offset.
        var model = new CreateMatchEmojiModel()
        {
            CreatedAt = DateTimeOffset.Now,
            Type = emoji,
        };
        await _httpClient.PostAsync($"/api/matches/{id}/emojies", model);
    }

    public async Task SendComment(string text, int id, string imageUrl)
    {
        var model = new CreateMatchCommentModel()
        {
            CreatedAt = DateTimeOffset.Now,
            ImageUrl = imageUrl,
            Text = text,
        };
        
        await _httpClient.PostAsync($"/api/matches/{id}/comments", model);
    }
}
