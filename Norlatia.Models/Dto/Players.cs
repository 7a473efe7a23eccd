/*
 * Describes players, the signed-in user, team settings, team-balance results and token payloads.
 * PlayerDto is the only type here that raises PropertyChanged, and only for its three client-side
 * flags; Id, FullName and Email are plain properties. The flags are JsonIgnore, so they are never
 * sent or read back.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Norlatia.Models.Dto;

public enum ApplicationTheme { Light, Dark }

/// <summary>A player of the team. The selection flags belong to the new-match popup's lists.</summary>
public class PlayerDto : INotifyPropertyChanged
{
    private bool _isSelected;
    private bool _isInvitationSelected;
    /// <summary>
    /// Starts true, so a new player is visible until something sets the flag to false.
    /// </summary>
    private bool _isVisible = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    public int Id { get; set; }
    public string FullName { get; set; } = "";
    public string Email { get; set; } = "";

    /// <summary>
    /// Each setter raises PropertyChanged on every assignment, even when the value is unchanged;
    /// CallerMemberName supplies the property name.
    /// </summary>
    [JsonIgnore] public bool IsSelected { get => _isSelected; set { _isSelected = value; Notify(); } }
    [JsonIgnore] public bool IsInvitationSelected { get => _isInvitationSelected; set { _isInvitationSelected = value; Notify(); } }
    [JsonIgnore] public bool IsVisible { get => _isVisible; set { _isVisible = value; Notify(); } }

    private void Notify([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

public class PlayerCollection { public List<PlayerDto> Values { get; set; } = new(); }

public class CurrentUserDto
{
    public int IdPlayer { get; set; }
    public string DisplayName { get; set; } = "";
    public string Email { get; set; } = "";
    public ApplicationTheme Theme { get; set; }
}

public class TeamSettings
{
    public int NumberOfGoalsToWin { get; set; }
    /// <summary>
    /// Nullable, unlike NumberOfGoalsToWin, so code that reads it must handle a missing value.
    /// </summary>
    public int? NumberOfWinnedSetsToWin { get; set; }
    public bool ShowAditionalPositionImages { get; set; }
    public List<string?> AdditionalMedalsSettings { get; set; } = new();
}

public class TeamBalanceDto
{
    public int IdPlayer1 { get; set; }
    public int IdPlayer2 { get; set; }
    public double Difference { get; set; }
}

public class TeamBalanceCollectionDto { public List<TeamBalanceDto> Values { get; set; } = new(); }

public class RefreshTokenDto { public string RefreshToken { get; set; } = ""; }
public class AccessTokenDto { public string AccessToken { get; set; } = ""; }
