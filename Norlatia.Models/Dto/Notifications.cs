/*
 * Describes match invitations, bell notifications and the requests that mark notifications as read
 * or register a device for push messages. The JsonIgnore flags on MatchInvitation are set on the
 * client and never read from JSON. NotificationsView binds its Accept, Reject and Start buttons to
 * those flags.
 */
using System.Text.Json.Serialization;

namespace Norlatia.Models.Dto;

public enum PushNotificationProvider { Expo, Firebase, WebPush }

public class MatchInvitation
{
    public int Id { get; set; }
    /// <summary>The player who sent the invitation.</summary>
    public int IdPlayer { get; set; }
    public string Token { get; set; } = "";
    public string Text { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    /// <summary>
    /// One entry per invited player, each with its own Accepted flag.
    /// </summary>
    public List<MatchInvitationPlayer> Players { get; set; } = new();
    [JsonIgnore] public bool ShowAccept { get; set; }
    [JsonIgnore] public bool ShowReject { get; set; }
    [JsonIgnore] public bool CanStart { get; set; }
}

public class MatchInvitationPlayer
{
    public int IdPlayer { get; set; }
    public string DisplayName { get; set; } = "";
    public bool Accepted { get; set; }
}

public class MatchInvitationCollection { public List<MatchInvitation> Values { get; set; } = new(); }

public class BellNotificationModel
{
    /// <summary>
    /// A string id, matching the string id parameter of INotificationService.MarkAsRead.
    /// </summary>
    public string Id { get; set; } = "";
    public string Text { get; set; } = "";
    public bool IsRead { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public class BellNotificationCountModel { public long BellUnreadCount { get; set; } }

public class MarkAsReadModel
{
    public List<string> ReadNotifications { get; set; } = new();
    /// <summary>
    /// INotificationService.MarkAsRead and MarkAllAsRead take a connection id string of the same
    /// kind as a parameter.
    /// </summary>
    public string SignalRConnectionId { get; set; } = "";
}

public class MarkAllAsReadModel { public string SignalRConnectionId { get; set; } = ""; }

public class PushNotificationSubscribeModel
{
    public SubscribeDeviceInfo Device { get; set; } = new();
    public PushNotificationProvider Provider { get; set; }
    public string Token { get; set; } = "";
    public string Endpoint { get; set; } = "";
}

public class SubscribeDeviceInfo
{
    public string DeviceOs { get; set; } = "";
    public string BrowserVersion { get; set; } = "";
    public string BrowserId { get; set; } = "";
    public string Browser { get; set; } = "";
}
