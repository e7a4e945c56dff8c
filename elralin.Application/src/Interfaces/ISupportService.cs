/*
 * Contract for submitting contact-support messages and feature requests. Each call returns only
 * success or failure.
 */
using elralin.Application.Requests.Support;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface ISupportService : IAppService
    {
        Task<ApiResult> SubmitContactSupportAsync(ContactSupportRequest request);

        Task<ApiResult> SubmitFeatureRequestAsync(FeatureRequestRequest request);
    }
}
