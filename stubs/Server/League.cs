// The stand-in server's state and rules (see Program.cs).
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Norlatia.Models.Dto;

public class League
{
    private readonly object _lock = new();
    private readonly int _tokenLifetime;
    private readonly List<(int Season, GetMatchDto Match)> _matches = new();
    private readonly List<MatchInvitation> _invitations = new();
    private readonly List<(int Player, BellNotificationModel Notification)> _bell = new();
    private readonly Dictionary<int, List<PushNotificationSubscribeModel>> _subscriptions = new();
    private int _nextId = 1;

    public List<SeedPlayer> Players { get; }
    public List<Season> Seasons { get; }
    public int CurrentSeason { get; }
    public TeamSettings Settings { get; }
    public IHubContext<NotificationsHub>? Hub { get; set; }

    public League(string seedFile, int tokenLifetime)
    {
        _tokenLifetime = tokenLifetime;
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        options.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedFile), options)!;
        (Players, Seasons, CurrentSeason, Settings) = (seed.Players, seed.Seasons, seed.CurrentSeason, seed.Settings);
        foreach (var m in seed.Matches)
        {
            var sets = m.Sets.Select((score, i) => Set(m.TeamA, m.TeamB, i, score[0], score[1])).ToList();
            Store(m.Season, m.Date, m.TeamA, m.TeamB, sets);
        }
    }

    public SeedPlayer? Player(int id) => Players.FirstOrDefault(x => x.Id == id);

    private string Name(int id) => Player(id)?.FullName ?? "";

    // Tokens

    /// <summary>
    /// Tokens are signed, not stored, so a session outlives a restart of the stand-in:
    /// "player.expiry.signature", the refresh token having no expiry.
    /// </summary>
    public (string Access, string Refresh) SignIn(int player) => (NewAccessToken(player), Sign($"{player}.refresh"));

    public string? Refresh(string refreshToken) =>
        Verify(refreshToken) is [var player, "refresh"] && int.TryParse(player, out var id) ? NewAccessToken(id) : null;

    private string NewAccessToken(int player) => Sign($"{player}.{DateTimeOffset.UtcNow.AddSeconds(_tokenLifetime).ToUnixTimeSeconds()}");

    public int? PlayerOf(string token) =>
        Verify(token) is [var player, var expiry] && long.TryParse(expiry, out var seconds) && seconds > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? int.Parse(player) : null;

    private static readonly byte[] Secret = System.Text.Encoding.UTF8.GetBytes("norlatia stand-in server");

    private static string Sign(string body) => body + "." + Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(Secret, System.Text.Encoding.UTF8.GetBytes(body)));

    private static string[]? Verify(string token)
    {
        var cut = token.LastIndexOf('.');
        return cut > 0 && Sign(token[..cut]) == token ? token[..cut].Split('.') : null;
    }

    public CurrentUserDto Me(int id)
    {
        var p = Player(id)!;
        return new CurrentUserDto { IdPlayer = p.Id, DisplayName = p.FullName, Email = p.Email, Theme = p.Theme };
    }

    public IResult Subscribe(int player, PushNotificationSubscribeModel model)
    {
        lock (_lock)
        {
            var list = _subscriptions.TryGetValue(player, out var l) ? l : _subscriptions[player] = new();
            list.RemoveAll(x => x.Endpoint == model.Endpoint);
            list.Add(model);
            return Results.Ok();
        }
    }

    // Matches

    /// <summary>A seeded set: the goals alternate between the two players of each team.</summary>
    private GetMatchSetDto Set(List<int> a, List<int> b, int index, int scoreA, int scoreB)
    {
        // Positions swap from one set to the next, as on the device.
        var (aOff, aDef, bOff, bDef) = index % 2 == 0 ? (a[0], a[1], b[0], b[1]) : (a[1], a[0], b[1], b[0]);
        var goals = new List<GetMatchSetGoalDto>();
        int ga = 0, gb = 0;
        while (ga < scoreA || gb < scoreB)
        {
            if (ga < scoreA && (gb >= scoreB || ga <= gb))
            {
                goals.Add(new GetMatchSetGoalDto { IdPlayer = ga % 3 == 2 ? aDef : aOff, ElapsedSeconds = 30 * (goals.Count + 1) });
                ga++;
            }
            else
            {
                goals.Add(new GetMatchSetGoalDto { IdPlayer = gb % 3 == 2 ? bDef : bOff, ElapsedSeconds = 30 * (goals.Count + 1) });
                gb++;
            }
        }
        return new GetMatchSetDto
        {
            IdPlayerTeamAOffense = aOff, IdPlayerTeamADefense = aDef, IdPlayerTeamBOffense = bOff, IdPlayerTeamBDefense = bDef,
            ScoreTeamA = scoreA, ScoreTeamB = scoreB, ElapsedSeconds = 30 * goals.Count, Goals = goals,
        };
    }

    private GetMatchDto Store(int season, DateTimeOffset createdAt, List<int> a, List<int> b, List<GetMatchSetDto> sets)
    {
        var match = new GetMatchDto
        {
            Id = _nextId++,
            CreatedAt = createdAt,
            ElapsedSeconds = sets.Sum(x => x.ElapsedSeconds),
            TeamAPlayers = a.Select(x => new GetMatchPlayerDto { IdPlayer = x, DisplayName = Name(x) }).ToList(),
            TeamBPlayers = b.Select(x => new GetMatchPlayerDto { IdPlayer = x, DisplayName = Name(x) }).ToList(),
            Sets = sets,
        };
        foreach (var goal in sets.SelectMany(x => x.Goals))
        {
            goal.Id = _nextId++;
        }
        match.Achievements = MatchAchievements(match).ToList();
        _matches.Add((season, match));
        return match;
    }

    public GetMatchDto? AddMatch(CreateMatchModel model)
    {
        if (model.TeamA.Count == 0 || model.TeamB.Count == 0 || model.Sets.Count == 0)
        {
            return null;
        }
        lock (_lock)
        {
            var sets = model.Sets.Select(s => new GetMatchSetDto
            {
                IdPlayerTeamAOffense = s.TeamA.Offense.Id, IdPlayerTeamADefense = s.TeamA.Defense.Id,
                IdPlayerTeamBOffense = s.TeamB.Offense.Id, IdPlayerTeamBDefense = s.TeamB.Defense.Id,
                ScoreTeamA = s.TeamA.Score, ScoreTeamB = s.TeamB.Score, ElapsedSeconds = s.ElapsedSeconds,
                Goals = s.Goals.Select(g => new GetMatchSetGoalDto { IdPlayer = g.IdPlayer, ElapsedSeconds = g.ElapsedSeconds }).ToList(),
            }).ToList();
            var match = Store(CurrentSeason, model.EndedAt ?? DateTimeOffset.Now, model.TeamA.Select(x => x.Id).ToList(), model.TeamB.Select(x => x.Id).ToList(), sets);
            if (model.ElapsedSeconds > 0)
            {
                match.ElapsedSeconds = model.ElapsedSeconds;
            }
            return match;
        }
    }

    private int SeasonOf(string? season) => int.TryParse(season, out var id) ? id : CurrentSeason;

    public List<GetMatchDto> Matches(string? season)
    {
        lock (_lock)
        {
            var id = SeasonOf(season);
            return _matches.Where(x => x.Season == id).Select(x => x.Match).ToList();
        }
    }

    public GetMatchDto? Match(int id)
    {
        lock (_lock)
        {
            return _matches.Select(x => x.Match).FirstOrDefault(x => x.Id == id);
        }
    }

    private static IEnumerable<int> PlayersOf(GetMatchDto m) => m.TeamAPlayers.Concat(m.TeamBPlayers).Select(x => x.IdPlayer);

    public async Task<IResult> Comment(int player, int matchId, CreateMatchCommentModel model)
    {
        var match = Match(matchId);
        if (match == null)
        {
            return Results.NotFound();
        }
        if (string.IsNullOrWhiteSpace(model.Text))
        {
            return Results.BadRequest("Empty comment");
        }
        int count;
        lock (_lock)
        {
            match.CommentsContext = match.CommentsContext.Append(new GetMatchCommentDto
            {
                Id = _nextId++, IdPlayer = player, PlayerDisplayName = Name(player), Text = model.Text, ImageUrl = model.ImageUrl, CreatedAt = model.CreatedAt,
            }).ToList();
            count = match.CommentsContext.Count;
        }
        await Hub!.Clients.All.SendAsync("onMatchCommentAdded", matchId, player, count);
        foreach (var other in PlayersOf(match).Where(x => x != player))
        {
            await Notify(other, $"{Name(player)} commented on a match: {model.Text}");
        }
        return Results.Ok();
    }

    /// <summary>A player's reaction to a match replaces their earlier one.</summary>
    public async Task<IResult> Emoji(int player, int matchId, CreateMatchEmojiModel model)
    {
        var match = Match(matchId);
        if (match == null)
        {
            return Results.NotFound();
        }
        int count;
        lock (_lock)
        {
            match.EmojiesContext = match.EmojiesContext.Where(x => x.IdPlayer != player)
                .Append(new GetMatchEmojiDto { IdPlayer = player, Type = model.Type, CreatedAt = model.CreatedAt }).ToList();
            count = match.EmojiesContext.Count(x => x.Type == model.Type);
        }
        await Hub!.Clients.All.SendAsync("onMatchEmojiAdded", matchId, player, model.Type.ToString(), count);
        return Results.Ok();
    }

    // Boards: one row a player who played in the season.

    private record Played(int Player, GetMatchDto Match, bool Won);

    private static IEnumerable<Played> Appearances(IEnumerable<GetMatchDto> matches) => matches.SelectMany(m =>
        m.TeamAPlayers.Select(p => new Played(p.IdPlayer, m, m.TeamAWon)).Concat(m.TeamBPlayers.Select(p => new Played(p.IdPlayer, m, m.TeamBWon))));

    /// <summary>3 points a match won; positions by points, then by fewer matches.</summary>
    private static List<(int Player, int Matches, int Points)> Rank(IEnumerable<GetMatchDto> matches) => Appearances(matches)
        .GroupBy(x => x.Player)
        .Select(g => (g.Key, g.Count(), 3 * g.Count(x => x.Won)))
        .OrderByDescending(x => x.Item3).ThenBy(x => x.Item2).ThenBy(x => x.Key).ToList();

    public const int MatchesToQualify = 3;

    public List<MainScoreboardItemDto> MainBoard(string? season)
    {
        var matches = Matches(season).OrderBy(x => x.CreatedAt).ToList();
        var now = Rank(matches);
        var before = Rank(matches.Take(matches.Count - 1));
        return now.Select((x, i) => new MainScoreboardItemDto
        {
            Id = x.Player, Name = Name(x.Player), Position = i + 1, MatchCount = x.Matches, Score = x.Points,
            Qualifies = x.Matches >= MatchesToQualify,
            LastPosition = before.FindIndex(b => b.Player == x.Player) is var p and >= 0 ? p + 1 : null,
        }).ToList();
    }

    /// <summary>
    /// Goals a set by the players of one position: scored (offense, or defense "given"), or
    /// received while in defense (fewest first).
    /// </summary>
    public List<OffenseDefenseScoreboardDto> PositionBoard(string? season, bool offense, bool given)
    {
        var rows = Matches(season).SelectMany(m => m.Sets).SelectMany(s => new[]
        {
            (Player: offense ? s.IdPlayerTeamAOffense : s.IdPlayerTeamADefense, Goals: Goals(s, offense ? s.IdPlayerTeamAOffense : s.IdPlayerTeamADefense, given, s.ScoreTeamB)),
            (Player: offense ? s.IdPlayerTeamBOffense : s.IdPlayerTeamBDefense, Goals: Goals(s, offense ? s.IdPlayerTeamBOffense : s.IdPlayerTeamBDefense, given, s.ScoreTeamA)),
        }).GroupBy(x => x.Player).Select(g => new OffenseDefenseScoreboardDto
        {
            Id = g.Key, DisplayName = Name(g.Key), TotalSets = g.Count(), AvgGoals = Math.Round((double)g.Sum(x => x.Goals) / g.Count(), 2),
        });
        var ordered = (given ? rows.OrderByDescending(x => x.AvgGoals) : rows.OrderBy(x => x.AvgGoals)).ThenByDescending(x => x.TotalSets).ToList();
        ordered.ForEach(x => x.Position = ordered.IndexOf(x) + 1);
        return ordered;
    }

    private static int Goals(GetMatchSetDto set, int player, bool given, int received) => given ? set.Goals.Count(g => g.IdPlayer == player) : received;

    /// <summary>Elo from 1000, K = 32, a team's rating being its players' average.</summary>
    private Dictionary<int, double> Elo(IEnumerable<GetMatchDto> matches)
    {
        var elo = new Dictionary<int, double>();
        double Of(int p) => elo.TryGetValue(p, out var e) ? e : 1000;
        foreach (var m in matches.OrderBy(x => x.CreatedAt))
        {
            var a = m.TeamAPlayers.Average(x => Of(x.IdPlayer));
            var b = m.TeamBPlayers.Average(x => Of(x.IdPlayer));
            var expectedA = 1 / (1 + Math.Pow(10, (b - a) / 400));
            var change = 32 * ((m.TeamAWon ? 1 : 0) - expectedA);
            m.TeamAPlayers.ForEach(x => elo[x.IdPlayer] = Of(x.IdPlayer) + change);
            m.TeamBPlayers.ForEach(x => elo[x.IdPlayer] = Of(x.IdPlayer) - change);
        }
        return elo;
    }

    public List<EloScoreboardDto> EloBoard(string? season)
    {
        var matches = Matches(season);
        var sets = matches.SelectMany(m => m.Sets).SelectMany(s => new[] { s.IdPlayerTeamAOffense, s.IdPlayerTeamADefense, s.IdPlayerTeamBOffense, s.IdPlayerTeamBDefense }).ToList();
        var goals = matches.SelectMany(m => m.Sets).SelectMany(s => s.Goals).ToList();
        return Elo(matches).OrderByDescending(x => x.Value).Select((x, i) => new EloScoreboardDto
        {
            Id = x.Key, DisplayName = Name(x.Key), Position = i + 1, EloPoints = (int)Math.Round(x.Value),
            TotalSets = sets.Count(p => p == x.Key),
            AvgGoals = Math.Round((double)goals.Count(g => g.IdPlayer == x.Key) / Math.Max(1, sets.Count(p => p == x.Key)), 2),
        }).ToList();
    }

    public MainSeasonStatsDto SeasonStats(string? season)
    {
        var matches = Matches(season);
        var sets = matches.SelectMany(x => x.Sets).ToList();
        var goals = sets.Sum(x => x.Goals.Count);
        return new MainSeasonStatsDto
        {
            MatchCount = matches.Count, SetCount = sets.Count, GoalCount = goals,
            PlayerCount = matches.SelectMany(PlayersOf).Distinct().Count(),
            GoalsPerSet = sets.Count == 0 ? 0 : Math.Round((double)goals / sets.Count, 2),
        };
    }

    /// <summary>A player's statistics over every season.</summary>
    public PlayerStats PlayerStats(int id)
    {
        List<GetMatchDto> all;
        lock (_lock)
        {
            all = _matches.Select(x => x.Match).ToList();
        }
        var mine = Appearances(all).Where(x => x.Player == id).ToList();
        var goalsToWin = Settings.NumberOfGoalsToWin;
        int tenToZeroWins = 0, tenToZeroLosts = 0, tenToNineWins = 0, tenToNineLosts = 0, goals = 0, allowed = 0, defenceWins = 0, offenseWins = 0;
        foreach (var (m, set) in mine.SelectMany(x => x.Match.Sets.Select(s => (x.Match, s))))
        {
            var inA = set.IdPlayerTeamAOffense == id || set.IdPlayerTeamADefense == id;
            var (own, other) = inA ? (set.ScoreTeamA, set.ScoreTeamB) : (set.ScoreTeamB, set.ScoreTeamA);
            var offense = set.IdPlayerTeamAOffense == id || set.IdPlayerTeamBOffense == id;
            goals += set.Goals.Count(g => g.IdPlayer == id);
            allowed += other;
            if (own > other)
            {
                tenToZeroWins += own == goalsToWin && other == 0 ? 1 : 0;
                tenToNineWins += own == goalsToWin && other == goalsToWin - 1 ? 1 : 0;
                offenseWins += offense ? 1 : 0;
                defenceWins += offense ? 0 : 1;
            }
            else
            {
                tenToZeroLosts += other == goalsToWin && own == 0 ? 1 : 0;
                tenToNineLosts += other == goalsToWin && own == goalsToWin - 1 ? 1 : 0;
            }
        }
        var winRate = Players.Where(p => p.Id != id).Select(p =>
        {
            var with = mine.Where(x => (x.Match.TeamAPlayers.Any(a => a.IdPlayer == id) ? x.Match.TeamAPlayers : x.Match.TeamBPlayers).Any(a => a.IdPlayer == p.Id)).ToList();
            var against = mine.Where(x => (x.Match.TeamAPlayers.Any(a => a.IdPlayer == id) ? x.Match.TeamBPlayers : x.Match.TeamAPlayers).Any(a => a.IdPlayer == p.Id)).ToList();
            return new PlayerStatsWinRate
            {
                IdPlayer = p.Id, DisplayName = p.FullName,
                WithMatchCount = with.Count, WithWinCount = with.Count(x => x.Won), WithWinPercent = Percent(with.Count(x => x.Won), with.Count),
                AgainstMatchCount = against.Count, AgainstWinCount = against.Count(x => x.Won), AgainstWinPercent = Percent(against.Count(x => x.Won), against.Count),
            };
        }).ToList();
        return new PlayerStats
        {
            IdPlayer = id, DisplayName = Name(id), Level = 1 + mine.Count / 5, MatchCount = mine.Count, WinCount = mine.Count(x => x.Won),
            TenToZeroWins = tenToZeroWins, TenToZeroLosts = tenToZeroLosts, TenToNineWins = tenToNineWins, TenToNineLosts = tenToNineLosts,
            GoalCount = goals, GoalsPerMatch = mine.Count == 0 ? 0 : Math.Round((double)goals / mine.Count, 2),
            GoalAllowedCount = allowed, GoalsAllowedPerMatch = mine.Count == 0 ? 0 : Math.Round((double)allowed / mine.Count, 2),
            DefenceWins = defenceWins, OffenseWins = offenseWins, WinRate = winRate,
        };
    }

    private static int Percent(int part, int whole) => whole == 0 ? 0 : (int)Math.Round(100.0 * part / whole);

    /// <summary>
    /// The three ways to split four players, the most even first by the players' Elo of the
    /// current season.
    /// </summary>
    public List<TeamBalanceDto> Balance(int p1, int p2, int p3, int p4)
    {
        var elo = Elo(Matches(null));
        double Of(int p) => elo.TryGetValue(p, out var e) ? e : 1000;
        var all = new[] { p1, p2, p3, p4 };
        return new[] { (p1, p2), (p1, p3), (p1, p4) }.Select(a =>
        {
            var b = all.Except([a.Item1, a.Item2]).ToList();
            return new TeamBalanceDto { IdPlayer1 = a.Item1, IdPlayer2 = a.Item2, Difference = Math.Abs(Of(a.Item1) + Of(a.Item2) - b.Sum(Of)) };
        }).OrderBy(x => x.Difference).ToList();
    }

    // Achievements

    /// <summary>
    /// Gold: a set won without a goal against. Silver: a match won after losing its first set.
    /// Bronze: five goals or more in one set.
    /// </summary>
    private IEnumerable<GetMatchAchievementDto> MatchAchievements(GetMatchDto m)
    {
        foreach (var set in m.Sets.Where(s => s.IsHallOfShameResult))
        {
            var winners = set.TeamAWon ? new[] { set.IdPlayerTeamAOffense, set.IdPlayerTeamADefense } : new[] { set.IdPlayerTeamBOffense, set.IdPlayerTeamBDefense };
            foreach (var p in winners.Distinct())
            {
                yield return Achievement(p, "Clean sheet", $"Won a set {Math.Max(set.ScoreTeamA, set.ScoreTeamB)}:0");
            }
        }
        if (m.Sets.Count > 0 && (m.TeamAWon && m.Sets[0].TeamBWon || m.TeamBWon && m.Sets[0].TeamAWon))
        {
            foreach (var p in m.TeamAWon ? m.TeamAPlayers : m.TeamBPlayers)
            {
                yield return Achievement(p.IdPlayer, "Comeback", "Won after losing the first set");
            }
        }
        foreach (var scorer in m.Sets.SelectMany(s => s.Goals.GroupBy(g => g.IdPlayer)).Where(g => g.Count() >= 5).Select(g => g.Key))
        {
            yield return Achievement(scorer, "Sharpshooter", "Five goals in one set");
        }
    }

    private GetMatchAchievementDto Achievement(int player, string name, string description) =>
        new() { IdPlayer = player, PlayerDisplayName = Name(player), Name = name, Description = description };

    private static readonly Dictionary<string, string> Levels = new() { ["Clean sheet"] = "gold", ["Comeback"] = "silver", ["Sharpshooter"] = "bronze" };

    private static string LevelOf(GetMatchAchievementDto a) => Levels[a.Name];

    public List<AchievementCollectionItemModel> AchievementCollection(string? season) => Matches(season)
        .SelectMany(m => m.Achievements).GroupBy(a => a.IdPlayer)
        .Select(g => new AchievementCollectionItemModel
        {
            IdPlayer = g.Key, PlayerDisplayName = Name(g.Key),
            GoldTrophyCount = g.Count(a => LevelOf(a) == "gold"), SilverTrophyCount = g.Count(a => LevelOf(a) == "silver"), BronzeTrophyCount = g.Count(a => LevelOf(a) == "bronze"),
        })
        .OrderByDescending(x => x.GoldTrophyCount).ThenByDescending(x => x.SilverTrophyCount).ThenByDescending(x => x.BronzeTrophyCount).ToList();

    /// <summary>A player's achievements of a season, grouped by name.</summary>
    public Dictionary<string, List<PlayerAchievementModel>> PlayerAchievements(int player, string? season) => Matches(season)
        .SelectMany(m => m.Achievements.Where(a => a.IdPlayer == player).Select(a => new PlayerAchievementModel { Name = a.Name, Description = a.Description, Level = LevelOf(a), CreatedAt = m.CreatedAt }))
        .GroupBy(a => a.Name).ToDictionary(g => g.Key, g => g.ToList());

    // Invitations and bell notifications

    public List<MatchInvitation> Invitations(int player)
    {
        lock (_lock)
        {
            return _invitations.Where(x => x.IdPlayer == player || x.Players.Any(p => p.IdPlayer == player)).ToList();
        }
    }

    public async Task<IResult> Invite(int player, InvitationModel model)
    {
        if (model.PlayerIds == null || model.PlayerIds.Count == 0 || model.PlayerIds.Any(x => Player(x) == null))
        {
            return Results.BadRequest("Unknown players");
        }
        MatchInvitation invitation;
        lock (_lock)
        {
            invitation = new MatchInvitation
            {
                Id = _nextId++, IdPlayer = player, Token = Guid.NewGuid().ToString("N"), Text = model.Text, CreatedAt = DateTimeOffset.Now,
                Players = model.PlayerIds.Prepend(player).Distinct().Select(x => new MatchInvitationPlayer { IdPlayer = x, DisplayName = Name(x), Accepted = x == player }).ToList(),
            };
            _invitations.Add(invitation);
        }
        foreach (var p in invitation.Players.Where(x => x.IdPlayer != player))
        {
            await Notify(p.IdPlayer, $"{Name(player)} invites you to a match: {model.Text}");
        }
        await InvitationChanged(invitation);
        return Results.Ok();
    }

    public async Task<IResult> Answer(int player, string token, bool accepted)
    {
        MatchInvitation? invitation;
        lock (_lock)
        {
            invitation = _invitations.FirstOrDefault(x => x.Token == token);
            if (invitation != null)
            {
                var entry = invitation.Players.FirstOrDefault(x => x.IdPlayer == player);
                if (entry == null)
                {
                    invitation.Players.Add(entry = new MatchInvitationPlayer { IdPlayer = player, DisplayName = Name(player) });
                }
                entry.Accepted = accepted;
            }
        }
        if (invitation == null)
        {
            return Results.NotFound();
        }
        await InvitationChanged(invitation);
        return Results.Ok();
    }

    /// <summary>A started invitation is over: it leaves every list.</summary>
    public async Task<IResult> Start(int player, int id)
    {
        MatchInvitation? invitation;
        lock (_lock)
        {
            invitation = _invitations.FirstOrDefault(x => x.Id == id && x.IdPlayer == player);
            if (invitation != null)
            {
                _invitations.Remove(invitation);
            }
        }
        if (invitation == null)
        {
            return Results.NotFound();
        }
        await InvitationChanged(invitation);
        return Results.Ok();
    }

    private Task InvitationChanged(MatchInvitation invitation) =>
        Hub!.Clients.Users(invitation.Players.Select(x => x.IdPlayer.ToString()).Append(invitation.IdPlayer.ToString()).Distinct()).SendAsync("onMatchInviteChange", invitation);

    private async Task Notify(int player, string text)
    {
        lock (_lock)
        {
            _bell.Add((player, new BellNotificationModel { Id = Guid.NewGuid().ToString("N"), Text = text, CreatedAt = DateTimeOffset.Now }));
        }
        await Hub!.Clients.User(player.ToString()).SendAsync("onUpdateBellNotifications", (int)Unread(player));
    }

    public List<BellNotificationModel> Bell(int player)
    {
        lock (_lock)
        {
            return _bell.Where(x => x.Player == player).Select(x => x.Notification).ToList();
        }
    }

    public long Unread(int player) => Bell(player).Count(x => !x.IsRead);

    /// <summary>Marks the given notifications, or all when ids is null, and tells the player's other connections the new count.</summary>
    public async Task<IResult> MarkRead(int player, List<string>? ids, string connectionId)
    {
        foreach (var n in Bell(player).Where(x => ids == null || ids.Contains(x.Id)))
        {
            n.IsRead = true;
        }
        await Hub!.Clients.GroupExcept(player.ToString(), connectionId ?? "").SendAsync("onUpdateBellNotifications", (int)Unread(player));
        return Results.Ok();
    }
}
