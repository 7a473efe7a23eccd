/*
 * Checks how ScoreboardsService assigns medal images to main scoreboard rows, with and without the
 * additional position images. A fake HTTP client returns the given rows for any GET, and a fake
 * user service supplies only team settings; every other member throws or does nothing.
 */
using Norlatia.Models.Dto;
using Norlatia.Services;
using Norlatia.Services.Interfaces;

namespace Norlatia.Tests;

public class ScoreboardsServiceTests
{
    private sealed class Board(List<MainScoreboardItemDto> rows) : IHttpClient
    {
        /// <summary>
        /// Casts the fixed result to T, so it only works while the service asks for this result
        /// type.
        /// </summary>
        public Task<T> GetAsync<T>(string uri) => Task.FromResult((T)(object)new MainScoreboardItemDtoArrayResult { Values = rows });
        public Task PostAsync(string uri, object data) => throw new NotSupportedException();
        public Task<T> PostAsync<T>(string uri, object data) => throw new NotSupportedException();
        public Task PatchAsync(string uri, object data) => throw new NotSupportedException();
        public Task PutAsync(string uri, object data) => throw new NotSupportedException();
        public Task<T> PutAsync<T>(string uri, object data) => throw new NotSupportedException();
        public Task DeleteAsync(string uri) => throw new NotSupportedException();
    }

    private sealed class User(TeamSettings settings) : IUserService
    {
        public CurrentUserDto? CurrentUser => null;
        public TeamSettings? CurrentTeamSettings => settings;
        public Task<bool> LoginAsync() => throw new NotSupportedException();
        public Task<CurrentUserDto> GetMeAsync() => throw new NotSupportedException();
        public Task<bool> InitializeUserAsync() => throw new NotSupportedException();
        public void Logout() { }
    }

    private static async Task<List<MainScoreboardItemDto>> Load(int rows, bool additional)
    {
        // Only the fifth additional medal setting is filled.
        var settings = new TeamSettings { ShowAditionalPositionImages = additional, AdditionalMedalsSettings = [null, null, null, null, "gold"] };
        // Rows carry positions 1 to n.
        var values = Enumerable.Range(1, rows).Select(p => new MainScoreboardItemDto { Position = p }).ToList();
        return (await new ScoreboardsService(new Board(values), new User(settings)).GetMainScoreboardAsync(null)).ToList();
    }

    [Fact]
    public async Task FourFixedMedalsThenTheSettingsAndChampionForTheLast()
    {
        var rows = await Load(7, additional: true);
        // The first four positions get four different images.
        Assert.Equal(4, rows.Take(4).Select(x => x.MedalSource).Distinct().Count());
        Assert.Same(rows[0].MedalSource, rows[4].MedalSource);   // position 5 uses the fifth setting
        Assert.Null(rows[5].MedalSource);                        // no setting for position 6
        Assert.NotNull(rows[6].MedalSource);                     // the last one is champion
        // The champion image must open as a stream.
        var stream = await ((StreamImageSource)rows[6].MedalSource!).Stream(CancellationToken.None);
        Assert.NotNull(stream);

        // Without additional images only the first four rows get medals, and the last row gets
        // none.
        var plain = await Load(7, additional: false);
        Assert.All(plain.Take(4), x => Assert.NotNull(x.MedalSource));
        Assert.All(plain.Skip(4), x => Assert.Null(x.MedalSource));
    }
}
