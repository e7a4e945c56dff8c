/*
 * Returns a flattened notification delivery log for the signed-in user's account tree, querying
 * the database context directly rather than through an application service. The action loads the
 * current user, gets the parent id from IExtractParentService, limits notifications to recipients
 * under that parent, applies the optional query-string filters, pages the notifications, and then
 * expands each one into a NotificationLogResponse row per delivery. Channel and status filters run
 * twice: in the database to choose notifications and in memory to choose which deliveries become
 * rows. Any exception is logged and returned as a 500 ApiResponse.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.PublicApi.Models;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.PublicApi.Controllers.AdminControllers
{

    [Route("api/admin/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class NotificationLogController : ControllerBase
    {
        private readonly DatabaseContext _context;
        private readonly ICurrentUserProvider _currentUser;
        private readonly IExtractParentService _extractParent;
        private readonly ILogger<NotificationLogController> _logger;

        public NotificationLogController(
            DatabaseContext context,
            ICurrentUserProvider currentUser,
            IExtractParentService extractParent,
            ILogger<NotificationLogController> logger)
        {
            _context = context;
            _currentUser = currentUser;
            _extractParent = extractParent;
            _logger = logger;
        }

        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<List<NotificationLogResponse>>), 200)]
        public async Task<IActionResult> GetNotificationLog(
            [FromQuery] Guid? recipientUserId = null,
            [FromQuery] string? notificationType = null,
            [FromQuery] string? deliveryChannel = null,
            [FromQuery] string? deliveryStatus = null,
            [FromQuery] DateTime? fromDate = null,
            [FromQuery] DateTime? toDate = null,
            [FromQuery] string? associatedItemType = null,
            [FromQuery] Guid? associatedItemId = null,
            [FromQuery] int page = 1,
            [FromQuery] int pageSize = 50)
        {
            try
            {
                // The token's user id is checked against the Users table, so a soft-deleted or
                // missing user gets 401 even with a valid token.
                var userInfo = _currentUser.GetCurrentUser();
                var currentUser = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == userInfo.Id && !u.IsDeleted);

                if (currentUser == null)
                    return Unauthorized(ApiResponse.ResponseUnauthorized("No active user session found."));

                var parentId = await _extractParent.GetParentIdAsync(currentUser.Id);

                // Scope rule: a notification is visible only if its recipient is the parent
                // account itself or a user whose ParentId is that parent, so results never cross
                // to another parent's users.
                var query = _context.SystemNotifications
                    .Include(n => n.User)
                    .Include(n => n.Deliveries)
                    .Where(n =>
                        n.User != null &&
                        (n.User.ParentId == parentId || n.User.Id == parentId));

                if (recipientUserId.HasValue)
                    query = query.Where(n => n.UserId == recipientUserId.Value);

                // Enum.TryParse is case-sensitive here and accepts numeric strings; an unparseable
                // value skips the filter silently instead of returning an error.
                if (!string.IsNullOrWhiteSpace(notificationType) &&
                    Enum.TryParse<SystemNotificationTypeEnum>(notificationType, out var type))
                    query = query.Where(n => n.NotificationType == type);

                // Stays null unless the channel parsed, which tells the in-memory step below
                // whether to narrow deliveries too.
                DeliveryChannelEnum? parsedChannel = null;
                if (!string.IsNullOrWhiteSpace(deliveryChannel) &&
                    Enum.TryParse<DeliveryChannelEnum>(deliveryChannel, out var channel))
                {
                    parsedChannel = channel;
                    // This only picks notifications that have at least one delivery on the
                    // channel; Include still loads all of their deliveries, which is why they are
                    // filtered again after loading.
                    query = query.Where(n => n.Deliveries.Any(d => d.DeliveryChannel == channel));
                }

                DeliveryStatusEnum? parsedStatus = null;
                if (!string.IsNullOrWhiteSpace(deliveryStatus) &&
                    Enum.TryParse<DeliveryStatusEnum>(deliveryStatus, out var status))
                {
                    parsedStatus = status;
                    // Channel and status are tested by separate Any clauses, so a notification
                    // with one delivery matching the channel and another matching the status
                    // passes here. The in-memory step then requires both on the same delivery, and
                    // such a notification yields no rows.
                    query = query.Where(n => n.Deliveries.Any(d => d.DeliveryStatus == status));
                }

                if (!string.IsNullOrWhiteSpace(associatedItemType))
                    query = query.Where(n => n.AssociatedItemType == associatedItemType);

                if (associatedItemId.HasValue)
                    query = query.Where(n => n.AssociatedItemId == associatedItemId.Value);

                // Both date bounds are inclusive and compare GeneratedAt as stored, with no
                // time-zone conversion.
                if (fromDate.HasValue)
                    query = query.Where(n => n.GeneratedAt >= fromDate.Value);

                if (toDate.HasValue)
                    query = query.Where(n => n.GeneratedAt <= toDate.Value);

                // Paging counts notifications, not output rows, and runs oldest first: page 3 with
                // pageSize 50 skips 100 notifications and takes 50. Each one then expands into
                // zero or more rows, so a page can hold more or fewer than pageSize entries.
                var notifications = await query
                    .OrderBy(n => n.GeneratedAt)
                    .Skip((page - 1) * pageSize)
                    .Take(pageSize)
                    .ToListAsync();

                // Example: a notification loaded with an email delivery and an in-app delivery,
                // requested with the email channel, yields only the email row. A notification with
                // no deliveries yields no rows at all.
                var result = notifications.SelectMany(n =>
                {
                    var deliveries = n.Deliveries.AsEnumerable();
                    if (parsedChannel != null)
                        deliveries = deliveries.Where(d => d.DeliveryChannel == parsedChannel.Value);
                    if (parsedStatus != null)
                        deliveries = deliveries.Where(d => d.DeliveryStatus == parsedStatus.Value);

                    return deliveries.Select(d => new NotificationLogResponse
                    {
                        NotificationId = n.Id,
                        RecipientUserId = n.UserId,
                        RecipientEmail = n.User?.Email?.Address,
                        NotificationType = n.NotificationType.ToString(),
                        Module = n.Module.ToString(),
                        Title = n.Title,
                        Description = n.Description,
                        DeliveryChannel = d.DeliveryChannel.ToString(),
                        DeliveryStatus = d.DeliveryStatus.ToString(),
                        GeneratedAt = n.GeneratedAt,
                        DeliveredAt = d.DeliveredAt,
                        ReadAt = d.ReadAt,
                        DismissedAt = d.DismissedAt,
                        TriggeringEvent = n.TriggeringEvent,
                        AssociatedItemType = n.AssociatedItemType,
                        AssociatedItemId = n.AssociatedItemId,
                        AssociatedItemTitle = n.AssociatedItemTitle,
                        ErrorMessage = d.ErrorMessage
                    });
                }).ToList();

                return Ok(ApiResponse<List<NotificationLogResponse>>.Ok(result, "Notification log fetched successfully."));
            }
            catch (Exception ex)
            {
                // The exception message goes back in the 500 body as well as into the log.
                _logger.LogError(ex, "Error getting notification log");
                return StatusCode(500, ApiResponse.ResponseServerError(ex.Message));
            }
        }
    }

    /// <summary>
    /// One log row per notification and delivery pair: notification fields repeat on each
    /// delivery's row, and enums are sent as their names via ToString.
    /// </summary>
    public class NotificationLogResponse
    {
        public Guid NotificationId { get; set; }
        public Guid RecipientUserId { get; set; }
        public string? RecipientEmail { get; set; }
        public string NotificationType { get; set; } = string.Empty;
        public string Module { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string DeliveryChannel { get; set; } = string.Empty;
        public string DeliveryStatus { get; set; } = string.Empty;
        public DateTime GeneratedAt { get; set; }
        public DateTime? DeliveredAt { get; set; }
        public DateTime? ReadAt { get; set; }
        public DateTime? DismissedAt { get; set; }
        public string TriggeringEvent { get; set; } = string.Empty;
        public string? AssociatedItemType { get; set; }
        public Guid? AssociatedItemId { get; set; }
        public string? AssociatedItemTitle { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
