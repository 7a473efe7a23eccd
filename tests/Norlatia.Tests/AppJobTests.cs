/*
 * Runs the app's view models end to end against a live server process. Each test calls Boot, which
 * sets up file-backed preferences and secure storage plus device services in a new temporary
 * folder, points the app at the shared server, builds the app container and signs a player in. The
 * view models are then resolved from that provider, and the tests check both their state and what
 * the server returns afterwards. SignInAs writes tokens into _store and uses the container's
 * static provider, so it only works after Boot; calling it again switches the signed-in player
 * inside the same container.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;
using RalbeVik;
using RalbeVik.ViewModels;

namespace Norlatia.Tests;

/// <summary>
/// The app's own view models and services, joined by MauiProgram, against the stand-in server,
/// with the host's platform services in a fresh data folder.
/// </summary>
[Collection("server")]
public class AppJobTests(LeagueServer server)
{
    /// <summary>
    /// Replaced by every Boot; SignInAs writes the tokens here.
    /// </summary>
    private FileStore _store = null!;

    private async Task<IServiceProvider> Boot(string email)
    {
        // A new temporary folder per boot means no saved preference, such as a current match left
        // by another test, is visible.
        _store = new FileStore(Path.Combine(Directory.CreateTempSubdirectory().FullName, "store.json"));
        // These platform services are set before CreateMauiApp runs, so whatever the container
        // builds already finds them.
        Device.Install(typeof(Preferences), _store);
        Device.Install(typeof(SecureStorage), _store);
        Device.Install(typeof(Connectivity), new Device());
        Device.Install(typeof(DeviceInfo), new Device());
        Device.Install(typeof(AppInfo), new Device());
        // Gives MAUI code that dispatches a current dispatcher even though no real UI loop runs.
        DispatcherProvider.SetCurrent(new UiThread());
        // The notification hub URL is the server's base URL with the hub path appended.
        _store.Set("server", server.Url);
        _store.Set("hub", server.Url + "/signalr/notifications");
        var app = MauiProgram.CreateMauiApp();
        // Resolving IApplication makes the container construct the application object, as a
        // running host would.
        app.Services.GetRequiredService<IApplication>();
        await SignInAs(email);
        // Returns the static provider the app keeps, which is the same one SignInAs resolves from.
        return MauiProgram.Services;
    }

    private async Task SignInAs(string email)
    {
        // The browser's callback answers the login prompt with the given email, so the whole
        // sign-in runs without input.
        var result = await new Browser(_ => Task.FromResult(email)).AuthenticateAsync(new WebAuthenticatorOptions
        {
            Url = new Uri(server.Url + "/account/login?app=maui"),
            CallbackUrl = new Uri("norlatia://"),
        });
        await _store.SetAsync("access_token", result.AccessToken);
        await _store.SetAsync("refresh_token", result.RefreshToken);
        // Must succeed with the newly stored tokens; a false result fails the test here rather
        // than later in a view model.
        Assert.True(await MauiProgram.Services.GetRequiredService<IUserService>().InitializeUserAsync());
    }

    [Fact]
    public async Task DashboardLoadsTheCurrentSeasonItsBoardAndPagesOfMatches()
    {
        // Season 2 is expected to be the current one.
        var dashboard = (await Boot("anna@norlatia.example")).GetRequiredService<DashboardViewModel>();
        await dashboard.GetSeasons();
        Assert.Equal(2, dashboard.CurrentSeason.Id);

        // GetMatches returns true while the requested page has matches: pages 0 and 1 do, page 2
        // does not. Page 1 appends without repeating any id, and asking for page 0 again resets
        // the list to 20 instead of adding to it.
        Assert.True(await dashboard.GetMatches(0));
        Assert.Equal(20, dashboard.Matches.Count);
        Assert.True(await dashboard.GetMatches(1));
        Assert.False(await dashboard.GetMatches(2));
        Assert.Equal(dashboard.Matches.Count, dashboard.Matches.Select(x => x.Id).Distinct().Count());
        Assert.True(await dashboard.GetMatches(0));
        Assert.Equal(20, dashboard.Matches.Count);

        // In season 1 the board holds non-qualifying players, listed after every qualifying one,
        // with each group in position order and a medal on positions 1 to 4.
        dashboard.CurrentSeason = dashboard.Seasons.First(x => x.Id == 1);
        await dashboard.GetScoreboard();
        var board = dashboard.Scoreboard.ToList();
        Assert.Contains(board, x => !x.Qualifies);
        Assert.Equal(board.OrderByDescending(x => x.Qualifies).ThenBy(x => x.Position).Select(x => x.Id), board.Select(x => x.Id));
        Assert.All(board.Where(x => x.Position <= 4), x => Assert.NotNull(x.MedalSource));
    }

    [Fact]
    public async Task AThumbUpChangesTheCountOfTheCardThatShowsIt()
    {
        var dashboard = (await Boot("dana@norlatia.example")).GetRequiredService<DashboardViewModel>();
        await dashboard.GetSeasons();
        await dashboard.GetMatches(0);
        // The card is watched through PropertyChanged so the test can see that it is updated in
        // place and not replaced.
        var match = dashboard.Matches[3];
        var changed = new List<string?>();
        match.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        var before = match.ThumbUpCount;

        // After the thumbs-up, reloading that match's emojis must raise ThumbUpCount by one on the
        // same object, so a bound card redraws.
        await dashboard.GiveThumbsUp(match.Id);
        await dashboard.GetMatchEmojies(match.Id);

        Assert.Equal(before + 1, match.ThumbUpCount);
        Assert.Contains(nameof(GetMatchDto.ThumbUpCount), changed);

        // The counts come live over the page's hub connection; a page that appears again stops the one it had.
        var page = new LivePage();
        // Appear(null) waits for a connected hub; Appear(first) waits for a different connected
        // one, and the first must then be disconnected.
        var first = await page.Appear(null);
        await page.Appear(first);
        Assert.Equal(HubConnectionState.Disconnected, first.State);
    }

    /// <summary>
    /// Subclass that exposes the page's protected OnAppearing and its hub connection field.
    /// </summary>
    private sealed class LivePage : RalbeVik.Views.BasePage
    {
        public async Task<HubConnection> Appear(HubConnection? before)
        {
            OnAppearing();
            // Polls up to 100 times at 50 ms, about five seconds, until the page holds a
            // connection other than before and it is Connected. On timeout it returns whatever it
            // has, so the caller's assertion fails instead of hanging.
            for (var i = 0; i < 100 && (_hubConnection == before || _hubConnection.State != HubConnectionState.Connected); i++)
            {
                await Task.Delay(50);
            }
            return _hubConnection;
        }
    }

    [Fact]
    public async Task MatchDetailFillsSetsAndGoalsAndTakesComments()
    {
        var services = await Boot("emil@norlatia.example");
        var dashboard = services.GetRequiredService<DashboardViewModel>();
        await dashboard.GetSeasons();
        await dashboard.GetMatches(0);
        var detail = services.GetRequiredService<MatchDetailViewModel>();
        // A match with three sets makes the ordering check below meaningful.
        detail.Match = dashboard.Matches.First(x => x.Sets.Count == 3);

        // Loads the sets and goals into the chosen match.
        await detail.OnAppearing();

        Assert.Equal([1, 2, 3], detail.Match.Sets.Select(x => x.SetNumber));
        foreach (var set in detail.Match.Sets)
        {
            // Replays each set's goals in order. A goal counts for team A when its scorer held
            // either of A's positions, and the running tallies must equal the goal's stored score:
            // goals by A, B, A give 1:0, 1:1, 2:1.
            int a = 0, b = 0;
            foreach (var goal in set.Goals)
            {
                var teamA = goal.IdPlayer == set.IdPlayerTeamAOffense || goal.IdPlayer == set.IdPlayerTeamADefense;
                _ = teamA ? a++ : b++;
                Assert.Equal(teamA, goal.IsTeamAGoal);
                Assert.Equal((a, b), (goal.TeamAScore, goal.TeamBScore));
                // IsOffense is true when the scorer held the offense position of either team.
                Assert.Equal(goal.IdPlayer == set.IdPlayerTeamAOffense || goal.IdPlayer == set.IdPlayerTeamBOffense, goal.IsOffense);
                Assert.NotEqual("", goal.PlayerDisplayName);
            }
            // After the last goal the tallies must equal the set's final score.
            Assert.Equal((set.ScoreTeamA, set.ScoreTeamB), (a, b));
        }

        // Reloading comments must add exactly one, with the new text last.
        var comments = detail.Match.CommentsCount;
        detail.Text = "Well played";
        await detail.SendComment();
        await detail.GetMatchComments(detail.Match.Id);
        Assert.Equal(comments + 1, detail.Match.CommentsCount);
        Assert.Equal("Well played", detail.Match.Comments.Last().Text);

        // An empty comment is refused by the server, and SendComment lets the HttpRequestException
        // through.
        detail.Text = "";
        await Assert.ThrowsAsync<HttpRequestException>(detail.SendComment);
    }

    [Fact]
    public async Task AMatchIsChosenPlayedSetBySetAndEndsOnTheServer()
    {
        var services = await Boot("filip@norlatia.example");
        var selection = services.GetRequiredService<PlayMatchSelectionViewModel>();
        selection.SetPlayers(await selection.GetPlayers());
        selection.LoadSavedMatch();
        // The fresh data folder has no saved match to resume.
        Assert.False(selection.SavedMatchExists);
        var four = selection.Players.Where(x => x.Id is 1 or 2 or 3 or 4).ToList();
        // Team A must be the first pair the team service proposes, and the two teams together must
        // cover exactly players 1 to 4.
        await selection.GetTeams(four);
        var even = (await services.GetRequiredService<ITeamService>().GetTeams(four)).Values[0];
        var teamA = selection.Match.TeamA.Select(x => x.Id).Order().ToList();
        Assert.Equal(new[] { even.IdPlayer1, even.IdPlayer2 }.Order(), teamA);
        Assert.Equal([1, 2, 3, 4], teamA.Concat(selection.Match.TeamB.Select(x => x.Id)).Order());

        // CreateMatch saves the match, so loading through the resolved selection view model finds
        // the same UniqueId.
        services.GetRequiredService<DashboardViewModel>().CreateMatch(selection.Match);
        var resumed = services.GetRequiredService<PlayMatchSelectionViewModel>();
        resumed.LoadSavedMatch();
        Assert.Equal(selection.Match.UniqueId, resumed.Match.UniqueId);

        var play = services.GetRequiredService<MatchInProgressViewModel>();
        // Loads the saved match and then the team settings from the server; the first set's team A
        // offense player scores every goal below.
        play.LoadMatch();
        await play.LoadTeamSettings();
        var firstOffense = play.CurrentSet.TeamA.Offense;
        var firstDefense = play.CurrentSet.TeamA.Defense;
        var scorer = firstOffense.Id;

        // A goal added and removed again for team B leaves its score at 0.
        await play.GoalAdded(new MatchSetGoal { IdPlayer = play.CurrentSet.TeamB.Offense.Id });
        play.GoalRemoved(play.CurrentSet.TeamB.Offense.Id);
        Assert.Equal(0, play.CurrentSet.TeamB.Score);
        // Ten goals end set 1. GoalAdded returns false because the match goes on, and a second set
        // is created.
        for (var i = 0; i < 10; i++)
        {
            Assert.False(await play.GoalAdded(new MatchSetGoal { IdPlayer = scorer }));
        }
        Assert.Equal(2, play.Match.Sets.Count);
        // The saved match is updated after the set, so reloading shows set 1 at 10.
        resumed.LoadSavedMatch();
        Assert.Equal(10, resumed.Match.Sets[0].TeamA.Score);
        // In set 2 team A's players swap positions, so the earlier defense player now plays
        // offense.
        Assert.Equal((firstDefense.Id, firstOffense.Id), (play.CurrentSet.TeamA.Offense.Id, play.CurrentSet.TeamA.Defense.Id));

        // Ten more goals win set 2. Only the final GoalAdded has to return true, and the saved
        // current match is then cleared.
        var ended = false;
        for (var i = 0; i < 10; i++)
        {
            ended = await play.GoalAdded(new MatchSetGoal { IdPlayer = scorer });
        }
        Assert.True(ended);
        Assert.Null(Preferences.Get("currentMatch", null));

        var matches = services.GetRequiredService<IMatchesService>();
        // The single match this query returns must have a 2:0 set score, team A's players, and all
        // 20 goals by the scorer.
        var stored = (await matches.GetMatches(1, null, 0)).Values.Single();
        Assert.Equal((2, 0), (stored.TeamAScore, stored.TeamBScore));
        Assert.Equal(teamA, stored.TeamAPlayers.Select(x => x.IdPlayer).Order());
        Assert.Equal(20, stored.Sets.Sum(x => x.Goals.Count(g => g.IdPlayer == scorer)));
    }

    [Fact]
    public async Task InADecidingSetEachTeamTakesThePositionsOfTheFirstSetItWon()
    {
        var services = await Boot("gita@norlatia.example");
        MatchPlayer P(int id) => new() { Id = id, DisplayName = $"P{id}" };
        // Sets = null starts the match with no sets played.
        services.GetRequiredService<DashboardViewModel>().CreateMatch(new CreateMatchModel { TeamA = [P(1), P(2)], TeamB = [P(3), P(4)], Sets = null });
        var play = services.GetRequiredService<MatchInProgressViewModel>();
        play.LoadMatch();
        // Set locally, these settings end a set on a single goal.
        play.TeamSettings = new TeamSettings { NumberOfGoalsToWin = 1, NumberOfWinnedSetsToWin = 3 };

        await play.GoalAdded(new MatchSetGoal { IdPlayer = play.CurrentSet.TeamB.Offense.Id });   // B wins set 1 with 3 in offense
        // Swapping positions is not offered in an ordinary set.
        Assert.False(play.AllowChangeOffenseAndDefense);
        await play.GoalAdded(new MatchSetGoal { IdPlayer = play.CurrentSet.TeamB.Offense.Id });   // B wins set 2, two sets up

        // After two sets a third, deciding set exists and allows swapping. Team B won set 1 with
        // player 3 in offense, so 3 is in offense again; team A, which won no set, has player 1 in
        // offense.
        Assert.Equal(3, play.Match.Sets.Count);
        Assert.True(play.AllowChangeOffenseAndDefense);
        Assert.Equal(3, play.CurrentSet.TeamB.Offense.Id);
        Assert.Equal(1, play.CurrentSet.TeamA.Offense.Id);
    }

    [Fact]
    public async Task AnInvitationGoesFromSendingToAcceptingToStarting()
    {
        var services = await Boot("boris@norlatia.example");
        var users = services.GetRequiredService<IUserService>();
        var selection = services.GetRequiredService<PlayMatchSelectionViewModel>();
        selection.SetPlayers(await selection.GetPlayers());
        selection.InvitationText = "Friday?";
        // Boris invites players 1, 3 and 4 with this text.
        await selection.SendInvitationToPlayers(selection.Players.Where(x => x.Id is 1 or 3 or 4).ToList());

        // Reloads the invitations and takes the last one with this text, so invitations with other
        // texts are ignored.
        async Task<MatchInvitation> Invitation(NotificationsViewModel vm)
        {
            await vm.GetMatchInvitations();
            return vm.MatchInvitations.Last(x => x.Text == "Friday?");
        }

        var boris = services.GetRequiredService<NotificationsViewModel>();
        var sent = await Invitation(boris);
        // The sender sees no Accept, sees Reject, and cannot start yet.
        Assert.Equal((false, true, false), (sent.ShowAccept, sent.ShowReject, sent.CanStart));

        foreach (var email in new[] { "anna@norlatia.example", "cyril@norlatia.example", "dana@norlatia.example" })
        {
            // Switches the signed-in player inside the same container, then resolves the view
            // model again.
            await SignInAs(email);
            var invited = services.GetRequiredService<NotificationsViewModel>();
            // Page 0 of the notifications holds this invitation's notification first, and page 1
            // is empty.
            var unread = await invited.GetNotificationsCount();
            Assert.True(await invited.GetNotifications(0));
            Assert.Contains("Friday?", invited.Notifications[0].Text);
            Assert.False(await invited.GetNotifications(1));
            var invitation = await Invitation(invited);
            // An invitee who has not answered sees only Accept.
            Assert.Equal((true, false, false), (invitation.ShowAccept, invitation.ShowReject, invitation.CanStart));

            await invited.AcceptInvitation(invitation);
            // After accepting, Reject is shown in place of Accept.
            Assert.Equal((false, true), ((await Invitation(invited)).ShowAccept, (await Invitation(invited)).ShowReject));

            // Marking the notification read lowers both the local count and the server's count by
            // one.
            await invited.MarkNotificationAsRead(invited.Notifications[0].Id, "");
            Assert.Equal(unread - 1, invited.NotificationsCount);
            Assert.Equal(unread - 1, await invited.GetNotificationsCount());
        }

        await SignInAs("boris@norlatia.example");
        boris = services.GetRequiredService<NotificationsViewModel>();
        var ready = await Invitation(boris);
        // Once all three have accepted, the sender can start, and starting removes the invitation
        // from his list.
        Assert.True(ready.CanStart);
        await boris.StartInvitation(ready);
        await boris.GetMatchInvitations();
        Assert.DoesNotContain(boris.MatchInvitations, x => x.Id == ready.Id);
    }

    [Fact]
    public async Task StatsLoadEveryBoardOfASeasonAndAPlayersStatistics()
    {
        var services = await Boot("hana@norlatia.example");
        var stats = services.GetRequiredService<StatViewModel>();
        await stats.GetSeasons();
        stats.CurrentSeason = stats.Seasons.First(x => x.Id == 1);
        // The five loads run concurrently against the same view model.
        await Task.WhenAll(stats.GetMainSeasonStats(), stats.GetOffenseScoreboard(), stats.GetDefenseReceivedScoreboard(), stats.GetDefenseGivenScoreboard(), stats.GetEloScoreboard());

        Assert.Equal(5, stats.MainSeasonStats.MatchCount);
        Assert.Equal(12, stats.MainSeasonStats.SetCount);
        // Each board numbers its positions 1 to n in order and gives its first row a medal.
        foreach (var board in new IEnumerable<OffenseDefenseScoreboardDto>[] { stats.OffenseDefenseScoreboard, stats.DefenceReceivedScoreboard, stats.DefenceGivenScoreboard, stats.EloScoreboard })
        {
            Assert.Equal(Enumerable.Range(1, board.Count()), board.Select(x => x.Position));
            Assert.NotNull(board.First().MedalSource);
        }
        // The Elo board is ordered by points, highest first.
        Assert.Equal(stats.EloScoreboard.OrderByDescending(x => x.EloPoints).Select(x => x.Id), stats.EloScoreboard.Select(x => x.Id));

        var player = services.GetRequiredService<PlayerDetailViewModel>();
        await player.GetUserStats(2);
        Assert.Equal("Boris Kral", player.PlayerStats.DisplayName);
        // Player 2 has seven win-rate entries, and their match counts add up to the player's
        // total.
        Assert.Equal(7, player.PlayerStats.WinRate.Count);
        Assert.Equal(player.PlayerStats.MatchCount, player.PlayerStats.WinRate.Sum(x => x.WithMatchCount));
    }

    [Fact]
    public async Task TrophiesOfASeasonAndOnePlayersDetail()
    {
        var services = await Boot("cyril@norlatia.example");
        var trophies = services.GetRequiredService<TrophyViewModel>();
        await trophies.GetSeasons();
        trophies.CurrentSeason = trophies.Seasons.First(x => x.Id == 1);
        await trophies.GetAchievements();
        // The detail for the first player lists one entry per trophy, and entries with the same
        // name sit next to each other: grouping by name in first-seen order leaves the sequence
        // unchanged.
        var first = trophies.AchievementsCollection.First();

        var detail = services.GetRequiredService<TrophyDetailViewModel>();
        detail.CurrentSeason = trophies.CurrentSeason;
        await detail.GetAchievements(first.IdPlayer);

        Assert.Equal(first.GoldTrophyCount + first.SilverTrophyCount + first.BronzeTrophyCount, detail.AchievementsCollection.Count);
        Assert.Equal(detail.AchievementsCollection.GroupBy(x => x.Name).SelectMany(g => g), detail.AchievementsCollection);
    }
}
