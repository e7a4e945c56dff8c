/*
 * Exposes an authorized, version 1.0 HTTP API under api/service-provider for service providers,
 * their uploaded documents, agreements, HIPAA documentation and risk or vendor assessments. Every
 * action passes its bound request or route id to the injected IAdminServiceProviderService and
 * turns the returned result into an HTTP response through the ToActionResult extension, so the
 * service result sets status and body. Before delegating, some actions reject a null request with
 * 400, copy the route id onto the request, or run the request's own ValidateAsync and return 400
 * with messages grouped by property name. The controller holds no state beyond the service
 * reference.
 */
using elralin.PublicApi.Models;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Requests;
using elralin.Application.Services;
using Microsoft.AspNetCore.Authorization;
using elralin.PublicApi.Extensions;

namespace elralin.PublicApi.Controllers.AdminControllers
{
    /// <summary>
    /// Authorize covers every action here and none opts out, so no endpoint answers an anonymous
    /// caller; ApiController adds automatic 400 responses when model binding leaves model state
    /// invalid, and that check runs before any action body.
    /// </summary>
    [Route("api/service-provider")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class ServiceProviderController : ControllerBase
    {
        /// <summary>
        /// The single dependency through which every action does its work; it is assigned once in
        /// the constructor from dependency injection and only read afterwards.
        /// </summary>
        private readonly IAdminServiceProviderService _service;

        public ServiceProviderController(IAdminServiceProviderService service)
        {
            _service = service;
        }

        /// <summary>
        /// The limit is 314,572,800 bytes, that is 300 × 1024 × 1024, or 300 MiB, overriding the
        /// server's default body cap for this upload; every multipart endpoint here uses the same
        /// limit except upload-doc.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> CreateServiceProvider([FromForm] CreateServiceProviderRequest request)
        {
            // No null check or controller-level validation happens here, so whatever the form
            // binder produced goes straight to CreateAsync.
            var result = await _service.CreateAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("{id:guid}")]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> UpdateProviderAsync(Guid id, [FromForm] UpdateServiceProviderDetailRequest request)
        {
            // Answers 400 with a fixed message before the service is reached when no request
            // object was bound.
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // The route GUID overwrites any Id sent in the form, so the record passed to the
            // service is the one named in the URL; unlike the later update actions, no
            // ValidateAsync call follows.
            request.Id = id;
            var result = await _service.UpdateProviderAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Query-string values bind into GetServiceProviderRequest; the declared 200 body is a
        /// PagedResult of ServiceProviderListResponse, so the page contents come from the service's
        /// handling of that request.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse<Shared.Responses.PagedResult<Application.Responses.ServiceProviderListResponse>>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetAllAsync([FromQuery] GetServiceProviderRequest request)
        {
            var result = await _service.GetAllAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// The guid constraint means a segment such as api/service-provider/abc matches no route
        /// here, and routing answers 404 without invoking this action.
        /// </summary>
        [HttpGet("{id:guid}")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse<Application.Responses.ServiceProviderDetailResponse>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetByIdAsync(Guid id)
        {
            var result = await _service.GetByIdAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Unlike the other multipart endpoints this one has no RequestSizeLimit, so the server's
        /// default body cap applies; the request is also forwarded without a null check.
        /// </summary>
        [HttpPost("upload-doc")]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> UploadDocumentAsync([FromForm] UploadServiceProviderDocRequest request)
        {
            var result = await _service.UploadDocumentAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// The route id is the only argument given to DeleteUploadedDocumentAsync; the action sends
        /// no body to the service.
        /// </summary>
        [HttpDelete("remove-uploaded-doc/{id:guid}")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> DeleteUploadedDocumentAsync(Guid id)
        {
            var result = await _service.DeleteUploadedDocumentAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// HttpDelete plus Route gives DELETE api/service-provider/{id}, which shares its template
        /// with the GET and PUT actions above and is told apart from them by the HTTP method.
        /// </summary>
        [HttpDelete]
        [Route("{id:guid}")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> RemoveProviderAsync(Guid id)
        {
            var result = await _service.RemoveProviderAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Shares its route template with AddServiceProviderAgreementAsync below; GET and POST pick
        /// between the two.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse<List<Application.Responses.GetSpAgreementResponse>>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        [Route("{serviceProviderId:guid}/agreements")]
        public async Task<IActionResult> GetServiceProviderAgreementsAsync(Guid serviceProviderId)
        {
            var result = await _service.GetServiceProviderAgreementsAsync(serviceProviderId);
            return result.ToActionResult();
        }

        /// <summary>
        /// The provider id comes from the route and reaches the service as a separate argument
        /// rather than being set on the request.
        /// </summary>
        [HttpPost]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 201)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        [Route("{serviceProviderId:guid}/agreements")]
        public async Task<IActionResult> AddServiceProviderAgreementAsync(Guid serviceProviderId, [FromForm] AddAgreementRequest request)
        {
            // Returns 400 with a fixed message when no form model was bound, so the service never
            // receives null.
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            var result = await _service.AddServiceProviderAgreementAsync(serviceProviderId, request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Both route GUIDs reach the service unchanged; the declared 404 is only documentation,
        /// since the actual status comes from the service result through ToActionResult.
        /// </summary>
        [HttpDelete]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 404)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        [Route("{serviceProviderId:guid}/agreements/{agreementId:guid}")]
        public async Task<IActionResult> DeleteServiceProviderAgreementAsync(Guid serviceProviderId, Guid agreementId)
        {
            var result = await _service.DeleteServiceProviderAgreementAsync(serviceProviderId, agreementId);
            return result.ToActionResult();
        }

        // ==================== Hipaa DOCUMENTATION ENDPOINTS ====================

        [HttpGet("{id:guid}/hipaa-documentation")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse<List<Application.Responses.HipaaDocumentationResponse>>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetHipaaDocumentationsAsync(Guid id)
        {
            // The route id is forwarded as is to GetHipaaDocumentationsAsync; the declared 200
            // body is a list of HipaaDocumentationResponse.
            var result = await _service.GetHipaaDocumentationsAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Looks a record up by its own docId, so unlike the list route above this path carries no
        /// provider id.
        /// </summary>
        [HttpGet("hipaa-documentation/{docId:guid}")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse<Application.Responses.HipaaDocumentationResponse>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetHipaaDocumentationByIdAsync(Guid docId)
        {
            var result = await _service.GetHipaaDocumentationByIdAsync(docId);
            return result.ToActionResult();
        }

        [HttpPost("hipaa-documentation")]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> CreateHipaaDocumentationAsync([FromForm] CreateHipaaDocumentationRequest request)
        {
            // Rejects a missing form model before validation, since ValidateAsync is called on the
            // request itself.
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // Validation runs in the controller instead of through model state; it is awaited
            // first so that IsValid and ValidationResult, read next, describe this request's bound
            // values.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                // Groups messages by property name while keeping their order: errors File:"A",
                // File:"B", Title:"C" become {File:[A,B], Title:[C]}, and a property with no
                // errors gets no key.
                var errors = new Dictionary<string, List<string>>();
                foreach (var err in request.ValidationResult.Errors)
                {
                    // The list for a property is created on its first error and reused for later
                    // ones, so each key is added once.
                    if (!errors.TryGetValue(err.PropertyName, out var list))
                    {
                        list = new List<string>();
                        errors[err.PropertyName] = list;
                    }
                    list.Add(err.ErrorMessage);
                }
                // Every failing field is reported in a single 400, and the service is not called.
                return BadRequest(ApiResponse.ResponseBadRequest(errors));
            }
            var result = await _service.CreateHipaaDocumentationAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("hipaa-documentation/{docId:guid}")]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> UpdateHipaaDocumentationAsync(Guid docId, [FromForm] UpdateHipaaDocumentationRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // The route docId is copied onto the request before validation, so any rule on Id sees
            // the route value and an Id sent in the form is discarded.
            request.Id = docId;
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                // Same grouping as in CreateHipaaDocumentationAsync; each of the five validating
                // actions repeats this loop, so a change to the error format has to be made in all
                // of them.
                var errors = new Dictionary<string, List<string>>();
                foreach (var err in request.ValidationResult.Errors)
                {
                    if (!errors.TryGetValue(err.PropertyName, out var list))
                    {
                        list = new List<string>();
                        errors[err.PropertyName] = list;
                    }
                    list.Add(err.ErrorMessage);
                }
                return BadRequest(ApiResponse.ResponseBadRequest(errors));
            }
            var result = await _service.UpdateHipaaDocumentationAsync(request);
            return result.ToActionResult();
        }

        [HttpDelete("hipaa-documentation/{docId:guid}")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> DeleteHipaaDocumentationAsync(Guid docId)
        {
            var result = await _service.DeleteHipaaDocumentationAsync(docId);
            return result.ToActionResult();
        }

        /// <summary>
        /// The only action here bound from a JSON body instead of a form; with ApiController, a
        /// body that cannot be bound gets an automatic 400 before this code runs.
        /// </summary>
        [HttpPost("assign-risk-assessment")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> AssignRiskAssessmentAsync([FromBody] AssignRiskAssessmentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // The service is called only when IsValid is true after ValidateAsync; otherwise the
            // grouped errors below are returned.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                var errors = new Dictionary<string, List<string>>();
                foreach (var err in request.ValidationResult.Errors)
                {
                    if (!errors.TryGetValue(err.PropertyName, out var list))
                    {
                        list = new List<string>();
                        errors[err.PropertyName] = list;
                    }
                    list.Add(err.ErrorMessage);
                }
                return BadRequest(ApiResponse.ResponseBadRequest(errors));
            }
            var result = await _service.AssignRiskAssessmentAsync(request);
            return result.ToActionResult();
        }

        [HttpPost("upload-vendor-assessment")]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> UploadVendorAssessmentAsync([FromForm] UploadVendorAssessmentRequest request)
        {
            // Rejects a missing form model before ValidateAsync is called on it.
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // Follows the same validate-then-group sequence as the HIPAA endpoints before
            // UploadVendorAssessmentAsync is reached.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                var errors = new Dictionary<string, List<string>>();
                foreach (var err in request.ValidationResult.Errors)
                {
                    if (!errors.TryGetValue(err.PropertyName, out var list))
                    {
                        list = new List<string>();
                        errors[err.PropertyName] = list;
                    }
                    list.Add(err.ErrorMessage);
                }
                return BadRequest(ApiResponse.ResponseBadRequest(errors));
            }
            var result = await _service.UploadVendorAssessmentAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("update-vendor-assessment/{id:guid}")]
        [RequestSizeLimit(314_572_800)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> UpdateVendorAssessmentAsync(Guid id, [FromForm] UpdateVendorAssessmentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // The route id replaces any form-supplied Id before validation, as in
            // UpdateHipaaDocumentationAsync, so the validator and the service both see the URL's
            // value.
            request.Id = id;
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                var errors = new Dictionary<string, List<string>>();
                foreach (var err in request.ValidationResult.Errors)
                {
                    if (!errors.TryGetValue(err.PropertyName, out var list))
                    {
                        list = new List<string>();
                        errors[err.PropertyName] = list;
                    }
                    list.Add(err.ErrorMessage);
                }
                return BadRequest(ApiResponse.ResponseBadRequest(errors));
            }
            // Reached only when the request passed validation with the route id already set on it.
            var result = await _service.UpdateVendorAssessmentAsync(request);
            return result.ToActionResult();
        }

        [HttpGet("{id:guid}/risk-assessment")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse<Application.Responses.RiskAssessmentResponse>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetRiskAssessmentAsync(Guid id)
        {
            // The route id is forwarded to GetRiskAssessmentAsync; the declared 200 body is a
            // single RiskAssessmentResponse rather than a list.
            var result = await _service.GetRiskAssessmentAsync(id);
            return result.ToActionResult();
        }

        [HttpPost("resend-risk-assessment/{assessmentInstanceId:guid}")]
        [Produces("application/json")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 404)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> ResendRiskAssessmentAsync(Guid assessmentInstanceId)
        {
            // Takes an assessment instance id from the route rather than a provider id, reads no
            // body and has no Consumes restriction; the declared 400 and 404 can only come from
            // the service result.
            var result = await _service.ResendRiskAssessmentAsync(assessmentInstanceId);
            return result.ToActionResult();
        }
    }
}
