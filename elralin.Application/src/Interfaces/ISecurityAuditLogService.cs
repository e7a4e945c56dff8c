using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    /// <summary>
    /// Writes are fire-and-report-nothing; reads return grouped rows.
    /// </summary>
    public interface ISecurityAuditLogService : IAppService
    {
        /// <summary>
        /// Records one log row for a security action.
        /// </summary>
        Task LogAsync(
            SecurityAuditEventType eventType,
            string description,
            Guid? actorUserId = null,
            Guid? targetUserId = null,
            Guid? organizationOwnerId = null,
            object? payload = null);

        /// <summary>
        /// Returns the security audit trail of an organisation identified by
        /// <paramref name="parentId"/>, with an optional from/to date range and row limit.
        /// </summary>
        Task<ApiResult<List<SecurityAuditLogGroupedResponse>>> GetSecurityAuditLogsAsync(
            Guid parentId,
            DateTime? from,
            DateTime? to,
            int? limit);

        /// <summary>
        /// Builds an export of the organisation's security audit trail and returns
        /// the file bytes along with a file name and content type.
        /// </summary>
        Task<ApiResult<(byte[] Data, string FileName, string ContentType)>> ExportSecurityAuditLogsExcelAsync(
            Guid parentId,
            DateTime? from,
            DateTime? to);
    }
}
