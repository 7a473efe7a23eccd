// Stand-in for the league server, which can't be had here: every endpoint that Norlatia.Services
// calls, the sign-in page and the SignalR hub, in memory, seeded from seed.json. Boards,
// statistics, achievements and team balancing are computed from the stored matches by simple rules
// of its own. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Setting: --TokenLifetime SECONDS (access-token lifetime, default 3600).
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using Norlatia.Models.Dto;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
void Json(JsonSerializerOptions o)
{
    o.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
    o.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true));
}
builder.Services.ConfigureHttpJsonOptions(o => Json(o.SerializerOptions));
builder.Services.AddSignalR().AddJsonProtocol(o => Json(o.PayloadSerializerOptions));
builder.Services.AddAuthentication("Token").AddScheme<AuthenticationSchemeOptions, TokenAuthentication>("Token", null);
builder.Services.AddAuthorization();
var league = new League(Path.Combine(AppContext.BaseDirectory, "seed.json"), builder.Configuration.GetValue("TokenLifetime", 3600));
builder.Services.AddSingleton(league);

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
league.Hub = app.Services.GetRequiredService<IHubContext<NotificationsHub>>();

app.MapGet("/account/login", (string? player) =>
{
    var known = league.Players.FirstOrDefault(x => string.Equals(x.Email, player, StringComparison.OrdinalIgnoreCase));
    if (known == null)
    {
        return Results.BadRequest("Unknown player");
    }
    var (access, refresh) = league.SignIn(known.Id);
    return Results.Redirect($"norlatia://?access_token={access}&refresh_token={refresh}");
});
app.MapPost("/api/refresh-token", (RefreshTokenDto model) =>
    league.Refresh(model.RefreshToken) is { } token ? Results.Ok(new AccessTokenDto { AccessToken = token }) : Results.Unauthorized());

var api = app.MapGroup("/api").RequireAuthorization();
api.MapGet("/account/me", (ClaimsPrincipal user) => league.Me(Me(user)));
api.MapGet("/teams/current/settings", () => league.Settings);
api.MapPost("/push-notifications/subscribe", (ClaimsPrincipal user, PushNotificationSubscribeModel model) => league.Subscribe(Me(user), model));
api.MapGet("/players", () => new PlayerCollection { Values = league.Players.Select(x => new PlayerDto { Id = x.Id, FullName = x.FullName, Email = x.Email }).ToList() });
api.MapGet("/seasons", () => new SeasonCollection { Values = league.Seasons, Current = league.Seasons.First(x => x.Id == league.CurrentSeason) });
api.MapGet("/matches", (string? season, int take, int skip) => new MatchCollection { Values = league.Matches(season).OrderByDescending(x => x.CreatedAt).ThenByDescending(x => x.Id).Skip(skip).Take(take).ToList() });
api.MapGet("/matches/{id:int}", (int id) => league.Match(id) is { } match ? Results.Ok(match) : Results.NotFound());
api.MapPost("/matches", (ClaimsPrincipal user, CreateMatchModel model) => league.AddMatch(model) is { } match ? Results.Ok(match) : Results.BadRequest());
api.MapGet("/matches/{id:int}/comments", (int id) => league.Match(id) is { } match ? Results.Ok(new MatchCommentsCollection { Values = match.CommentsContext.ToList() }) : Results.NotFound());
api.MapGet("/matches/{id:int}/emojies", (int id) => league.Match(id) is { } match ? Results.Ok(new MatchEmojiesCollection { Values = match.EmojiesContext.ToList() }) : Results.NotFound());
api.MapPost("/matches/{id:int}/comments", (ClaimsPrincipal user, int id, CreateMatchCommentModel model) => league.Comment(Me(user), id, model));
api.MapPost("/matches/{id:int}/emojies", (ClaimsPrincipal user, int id, CreateMatchEmojiModel model) => league.Emoji(Me(user), id, model));
api.MapGet("/scoreboards/main", (string? season) => new MainScoreboardItemDtoArrayResult { Values = league.MainBoard(season) });
api.MapGet("/scoreboards/offense", (string? season) => new OffenseDefenseScoreboardDtoArrayResult { Values = league.PositionBoard(season, offense: true, given: true) });
api.MapGet("/scoreboards/defense-received", (string? season) => new OffenseDefenseScoreboardDtoArrayResult { Values = league.PositionBoard(season, offense: false, given: false) });
api.MapGet("/scoreboards/defense-given", (string? season) => new OffenseDefenseScoreboardDtoArrayResult { Values = league.PositionBoard(season, offense: false, given: true) });
api.MapGet("/scoreboards/elo", (string? season) => new EloScoreboardDtoArrayResult { Values = league.EloBoard(season) });
api.MapGet("/stats/seasons/main", (string? season) => league.SeasonStats(season));
api.MapGet("/stats/players/{id:int}", (int id) => league.Player(id) == null ? Results.NotFound() : Results.Ok(league.PlayerStats(id)));
api.MapGet("/teams/autobalance", (int p1, int p2, int p3, int p4) => new TeamBalanceCollectionDto { Values = league.Balance(p1, p2, p3, p4) });
api.MapGet("/achievements", (string? season) => league.AchievementCollection(season));
api.MapGet("/achievements/players/{id:int}", (int id, string? season) => league.PlayerAchievements(id, season));
api.MapGet("/push-notifications/match-invitation", (ClaimsPrincipal user) => new MatchInvitationCollection { Values = league.Invitations(Me(user)) });
api.MapPost("/push-notifications/match-invitation", (ClaimsPrincipal user, InvitationModel model) => league.Invite(Me(user), model));
api.MapPost("/push-notifications/match-invitation/accept", (ClaimsPrincipal user, TokenModel model) => league.Answer(Me(user), model.Token, true));
api.MapPost("/push-notifications/match-invitation/refuse", (ClaimsPrincipal user, TokenModel model) => league.Answer(Me(user), model.Token, false));
api.MapPost("/push-notifications/match-invitation/{id:int}/started", (ClaimsPrincipal user, int id) => league.Start(Me(user), id));
api.MapGet("/bell-notifications", (ClaimsPrincipal user, int take, int skip) => league.Bell(Me(user)).OrderByDescending(x => x.CreatedAt).Skip(skip).Take(take).ToList());
api.MapGet("/bell-notifications/count", (ClaimsPrincipal user) => new BellNotificationCountModel { BellUnreadCount = league.Unread(Me(user)) });
api.MapPatch("/bell-notifications/mark-as-read", (ClaimsPrincipal user, MarkAsReadModel model) => league.MarkRead(Me(user), model.ReadNotifications, model.SignalRConnectionId));
api.MapPatch("/bell-notifications/mark-all-as-read", (ClaimsPrincipal user, MarkAllAsReadModel model) => league.MarkRead(Me(user), null, model.SignalRConnectionId));
app.MapHub<NotificationsHub>("/signalr/notifications").RequireAuthorization();

app.Run();

static int Me(ClaimsPrincipal user) => int.Parse(user.FindFirstValue(ClaimTypes.NameIdentifier)!);

public record InvitationModel(string Text, List<int> PlayerIds);
public record TokenModel(string Token);
public record SeedPlayer(int Id, string FullName, string Email, ApplicationTheme Theme);
public record SeedMatch(int Season, DateTimeOffset Date, List<int> TeamA, List<int> TeamB, List<int[]> Sets);
public record Seed(List<SeedPlayer> Players, List<Season> Seasons, int CurrentSeason, TeamSettings Settings, List<SeedMatch> Matches);

/// <summary>Each connection joins its player's group, so a change can leave out the connection that made it.</summary>
public class NotificationsHub : Hub
{
    public override Task OnConnectedAsync() => Groups.AddToGroupAsync(Context.ConnectionId, Context.UserIdentifier!);
}

/// <summary>
/// Bearer tokens from the Authorization header, or from the access_token query of the hub.
/// </summary>
public class TokenAuthentication(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, League league)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var header = Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ") ? header[7..] : Request.Query["access_token"].ToString();
        if (league.PlayerOf(token) is not int id)
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, id.ToString())], "Token");
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), "Token")));
    }
}
