/*
 * Runs a match while it is played: it restores the saved match from Preferences, credits each goal
 * to a team, closes a set when a team reaches the goal target, and posts the match once a team has
 * won enough sets. A stopwatch measures the current set, and a one-second dispatcher timer copies
 * its reading into ElapsedTime. After each change, the whole match is written back as JSON under
 * the "currentMatch" key. LoadMatch and LoadTeamSettings must run before GoalAdded, because goals
 * read CurrentSet and the team's win thresholds.
 */
namespace RalbeVik.ViewModels;
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;


using System.Text.Json;

public class MatchInProgressViewModel : BaseViewModel
{
	private CreateMatchModel _match;
	private readonly ITeamService _teamService;
	private readonly IMatchesService _matchesService;
	/// <summary>
	/// Backing value for ElapsedTime; it only changes when the timer ticks.
	/// </summary>
	private TimeSpan _timeSpan = TimeSpan.FromSeconds(0);
	/// <summary>
	/// Measures the set being played: it starts at construction, stops when a set closes and
	/// restarts for the next set, and PauseMatch and ResumeMatch stop and start it.
	/// </summary>
	private readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();
	private IDispatcherTimer _timer;
	private bool _allowChangeOffenseAndDefense;
	private bool _isPaused;

    public MatchInProgressViewModel(ITeamService teamService, IMatchesService matchesService, IPlayerService playerService, INotificationService notificationService) : base(playerService, notificationService)
    {
        _teamService = teamService;
        _matchesService = matchesService;

		// The stopwatch starts before any match is loaded, so time before LoadMatch counts toward
		// the first set.
		_stopwatch.Start();
        // The timer comes from the application dispatcher, so Tick and the ElapsedTime change it
        // raises run on that dispatcher's thread.
        _timer = Application.Current.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        // Ticks go on while paused; the stopwatch is stopped then, so ElapsedTime keeps showing
        // the same value.
        _timer.Tick += (s, e) =>
        {
            ElapsedTime = _stopwatch.Elapsed;
        };
        _timer.Start();


	}
    public TimeSpan ElapsedTime { 
		get { return _timeSpan; } 
		set {
			_timeSpan = value;
			NotifyPropertyChanged(nameof(ElapsedTime));
		}  
	}
	public CreateMatchModel Match {
		get { return _match; }
		set {
			_match = value;
			NotifyPropertyChanged(nameof(Match));
			// CurrentSet is computed from Match, so its bindings must be told as well.
			NotifyPropertyChanged(nameof(CurrentSet));
		}
	}
	/// <summary>
	/// The last set in Sets is the one in play; this is null when Match or Sets is null or Sets is
	/// empty.
	/// </summary>
	public MatchSet CurrentSet => Match?.Sets?.LastOrDefault();
	public TeamSettings TeamSettings { get; set; }

	public bool AllowChangeOffenseAndDefense
	{
		get { return _allowChangeOffenseAndDefense; }
		set
		{
			_allowChangeOffenseAndDefense = value;
			NotifyPropertyChanged(nameof(AllowChangeOffenseAndDefense));
		}
	}
	public bool IsPaused { 
		get { return _isPaused; } 
		set { 
			_isPaused = value;
			NotifyPropertyChanged(nameof(IsPaused));
		} 
	}

	public void LoadMatch()
	{
		// With nothing saved, Match is left as it was.
		var currentMatch = Preferences.Get("currentMatch", null);
		if (currentMatch != null)
		{
			Match = JsonSerializer.Deserialize<CreateMatchModel>(currentMatch);
			// The start time is reset to now on every load, including when a saved match is
			// resumed.
			Match.StartedAt = DateTimeOffset.Now;
		}
	}

	public async Task LoadTeamSettings()
	{
		// GoalAdded and CreateNewMatchSet read NumberOfGoalsToWin and NumberOfWinnedSetsToWin from
		// this, so it must be loaded first.
		TeamSettings = await _teamService.GetTeamSettings();
	}
	/// <summary>
	/// Handles goal added
	/// </summary>
	/// <returns>True if the match ended</returns>
	public async Task<bool> GoalAdded(MatchSetGoal goal) {
		// This becomes true only when closing the set also ends the match.
		bool switchSet = false;
		if (CurrentSet.Goals == null)
		{
			CurrentSet.Goals = new List<MatchSetGoal>();
		}
		CurrentSet.Goals.Add(goal);

		// The goal goes to team A only if the scorer plays for team A in the current set; any
		// other id, including an unknown one, scores for team B.
		if (CurrentSet.TeamA.Offense.Id == goal.IdPlayer || CurrentSet.TeamA.Defense.Id == goal.IdPlayer)
		{
			CurrentSet.TeamA.Score++;
		}
		else {
			CurrentSet.TeamB.Score++;
		}

		// Scores rise by one, so they hit the target exactly. With NumberOfGoalsToWin 10, team A
		// scoring at 9 reaches 10 and the set closes.
		if (CurrentSet.TeamA.Score == TeamSettings.NumberOfGoalsToWin || CurrentSet.TeamB.Score == TeamSettings.NumberOfGoalsToWin)
		{
			switchSet = await CreateNewMatchSet();
		}
		else
		{
            // A closing set is saved inside CreateNewMatchSet, so it is saved here only when the
            // set goes on.
            Preferences.Set("currentMatch", JsonSerializer.Serialize(Match));
        }

        NotifyPropertyChanged(nameof(CurrentSet));
        return switchSet;
        
	}
	/// <summary>
	/// Closes the current set and returns true when that finishes the match; otherwise it appends
	/// the next set.
	/// </summary>
	private async Task<bool> CreateNewMatchSet() {
        _stopwatch.Stop();
		// The cast comes before the division, which truncates: 95,400 ms gives 95 seconds.
		CurrentSet.ElapsedSeconds = (int)_stopwatch.ElapsedMilliseconds / 1000;
		// The next set starts with each team's first roster player on offense and last on defense;
		// the branches below may swap them.
		MatchSet newSet = new MatchSet
        {
            CreatedAt = DateTimeOffset.Now,
            TeamA = new MatchSetTeam()
            {
                Offense = Match.TeamA.FirstOrDefault(),
                Defense = Match.TeamA.LastOrDefault()
            },
            TeamB = new MatchSetTeam()
            {
                Offense = Match.TeamB.FirstOrDefault(),
                Defense = Match.TeamB.LastOrDefault()
            }

        };
		// When the setting is unset, two won sets win the match.
		int setsToWin = TeamSettings.NumberOfWinnedSetsToWin.HasValue ? TeamSettings.NumberOfWinnedSetsToWin.Value : 2;
		// The set just finished is still last in Sets, so it is counted. A drawn set counts for
		// neither team.
		int teamASetsWon = Match.Sets.Count(x => x.TeamA.Score > x.TeamB.Score);
		int teamBSetsWon = Match.Sets.Count(x => x.TeamB.Score > x.TeamA.Score);
		// With setsToWin 2, a team winning sets one and three reaches 2 here. The match is posted
		// and the new set is dropped.
		if (teamASetsWon == setsToWin || teamBSetsWon == setsToWin)
		{
			Match.EndedAt = DateTimeOffset.Now;
			// Match time is the sum of the set times, so paused stretches are left out.
			Match.ElapsedSeconds = Match.Sets.Sum(x => x.ElapsedSeconds);
			await _matchesService.CreateMatch(Match);
            // Clearing the key makes PlayMatchSelectionViewModel.LoadSavedMatch report that no
            // saved match exists.
            Preferences.Set("currentMatch", null);
            return true;
		}

		// From the third set on, if either team is one set from winning, each team takes the
		// positions of the first set it won (a team that won none keeps its starting ones) and
		// players may then change them. Otherwise both teams
		// swap offense and defense.
		if (Match.Sets.Count() >= 2)
		{
			// With setsToWin 3, a team holding 2 won sets triggers this branch.
			if (teamASetsWon + 1 == setsToWin || teamBSetsWon + 1 == setsToWin)
			{
				var firstSetTeamAWon = Match.Sets.FirstOrDefault(x => x.TeamA.Score > x.TeamB.Score);
				var firstSetTeamBWon = Match.Sets.FirstOrDefault(x => x.TeamB.Score > x.TeamA.Score);
				// The new set starts with the roster's first player on offense. The team is
				// swapped only when a different player was on offense in the first set it won.
				if (firstSetTeamAWon != null && firstSetTeamAWon.TeamA.Offense.Id != newSet.TeamA.Offense.Id){
					SwapOffenseAndDefense(newSet.TeamA);
				}
				if (firstSetTeamBWon != null && firstSetTeamBWon.TeamB.Offense.Id != newSet.TeamB.Offense.Id)
				{
					SwapOffenseAndDefense(newSet.TeamB);
				}
				// Nothing in this class sets the flag back to false.
				AllowChangeOffenseAndDefense = true;
			}
			else {
                SwapOffenseAndDefense(newSet.TeamA);
                SwapOffenseAndDefense(newSet.TeamB);
			}
        }
		else 
		{
            SwapOffenseAndDefense(newSet.TeamA);
            SwapOffenseAndDefense(newSet.TeamB);
        }

		// Restart zeroes the stopwatch, so the new set's time starts from 0.
		_stopwatch.Restart();
		Match.Sets.Add(newSet);
        Preferences.Set("currentMatch", JsonSerializer.Serialize(Match));
        // Only Match is raised here; GoalAdded raises CurrentSet after this returns.
        NotifyPropertyChanged(nameof(Match));
		return false;

    }
	
    /// <summary>
    /// Exchanges the team's two players in place and refreshes CurrentSet bindings.
    /// </summary>
    public void SwapOffenseAndDefense(MatchSetTeam team) {
		var temporalPlayer = team.Offense;
		team.Offense = team.Defense;
		team.Defense = temporalPlayer;
        NotifyPropertyChanged(nameof(CurrentSet));
    }

	/// <summary>
	/// Undoes the given player's most recent goal in the current set; if that player has no goal
	/// there, nothing changes or is saved.
	/// </summary>
	public void GoalRemoved(int id) {
		if (CurrentSet.Goals == null)
		{
			CurrentSet.Goals = new List<MatchSetGoal>();
		}
		MatchSetGoal currentGoal = CurrentSet.Goals.LastOrDefault(x => x.IdPlayer == id);
		if (currentGoal != null)
		{
			CurrentSet.Goals.Remove(currentGoal);
			// The team is found by the player's position in the current set, the same way
			// GoalAdded does it. A removal never reopens a set that is already closed.
			if (CurrentSet.TeamA.Offense.Id == id || CurrentSet.TeamA.Defense.Id == id)
			{
				CurrentSet.TeamA.Score--;
			}
			else
			{
				CurrentSet.TeamB.Score--;
			}
            Preferences.Set("currentMatch", JsonSerializer.Serialize(Match));
            NotifyPropertyChanged(nameof(CurrentSet));
        }
	}
	/// <summary>
	/// Only the stopwatch stops; IsPaused is not changed here.
	/// </summary>
	public void PauseMatch() 
	{
		_stopwatch.Stop();
	}

	public void ResumeMatch()
	{
		// Start keeps the accumulated time, unlike the Restart used between sets.
		_stopwatch.Start();
	}
}
