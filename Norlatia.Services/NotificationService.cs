/*
 * Covers bell notifications and match-invitation push endpoints. Invitation accept and refuse send
 * only the invitation's token. Starting an invitation sends the ids of the players who accepted.
 * Read-state changes are sent as PATCH requests carrying the caller's SignalR connection id.
 */
using Norlatia.Models.Dto;
using Norlatia.Services.Interfaces;

namespace Norlatia.Services;

public class NotificationService : INotificationService
{
    private readonly IHttpClient _httpClient;

    public NotificationService(IHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task AcceptInvitation(MatchInvitation invitation)
    {
        // The anonymous object's Token property is serialized as "token" by the client's camelCase
        // policy.
        await _httpClient.PostAsync("/api/push-notifications/match-invitation/accept", new
        {
            Token = invitation.Token,
        });
    }

    public async Task<IEnumerable<MatchInvitation>> GetMatchNotifications()
    {
        // Unwraps the collection's Values into a list.
        return (await _httpClient.GetAsync<MatchInvitationCollection>("/api/push-notifications/match-invitation")).Values.ToList();
    }

    public async Task<IEnumerable<BellNotificationModel>> GetNotifications(int page, int take= 20)
    {
        {
            // Zero-based paging: skip is take*page, so page 0 with the default take of 20 gives
            // the first 20, and page 1 gives items 20 to 39.
            return await _httpClient.GetAsync<IEnumerable<BellNotificationModel>>($"/api/bell-notifications?take={take}&skip={take * page}");

        }
    }

    public async Task<long> GetNotificationsCount()
    {
        {
            // Only the unread count from the count model is returned.
            return (await _httpClient.GetAsync<BellNotificationCountModel>($"/api/bell-notifications/count")).BellUnreadCount;

        }
    }

    public async Task InviteToMatch(object model)
    {
        await _httpClient.PostAsync("/api/push-notifications/match-invitation", model);
    }

    public async Task MarkAllAsRead(string connectionId)
    {
        var model = new MarkAllAsReadModel
        {
            SignalRConnectionId = connectionId
        };
        
        await _httpClient.PatchAsync("/api/bell-notifications/mark-all-as-read", model);
    }

    public async Task MarkAsRead(string id, string connectionId)
    {
        // A single id is wrapped in a list so the body has the same shape as a multi-id
        // mark-as-read request.
        var model = new MarkAsReadModel()
        {
            ReadNotifications = new List<string> {id},
            SignalRConnectionId = connectionId,
        };
        
        await _httpClient.PatchAsync("/api/bell-notifications/mark-as-read", model);
    }

    public async Task RejectInvitation(MatchInvitation invitation)
    {
        await _httpClient.PostAsync("/api/push-notifications/match-invitation/refuse", new
        {
            Token = invitation.Token,
        });
    }

    public async Task StartInvitation(MatchInvitation invitation)
    {
        // Only players with Accepted set are listed, and the LINQ query is enumerated when the
        // body is serialized.
        await _httpClient.PostAsync($"/api/push-notifications/match-invitation/{invitation.Id}/started", new
        {
            Ids = invitation.Players.Where(x => x.Accepted).Select(x => x.IdPlayer),
        });
    }
}
