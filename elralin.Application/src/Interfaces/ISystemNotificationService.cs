/*
 * Contract for creating a system notification.
 */
using elralin.Shared.Abstractions;

namespace elralin.Application.Interfaces
{
    public interface ISystemNotificationService : IAppService
    {
        /// <summary>
        /// The result carries a Guid, the identifier of the created notification.
        /// </summary>
        Task<Shared.Result.ApiResult<Guid>> CreateNotificationAsync(CreateSystemNotificationRequest request);
    }
}
