/*
 * Serves authenticated admin endpoints under api/Agreement for agreements, agreement categories
 * and agreement templates, with every action a thin pass-through to one
 * IAdminServiceProviderService. Each action awaits a single service call and converts the returned
 * result with the ToActionResult extension, so the status code and body come from the service
 * result rather than from this class. Create, update and delete actions carry HasPermission
 * attributes naming ServiceProviderManagement permissions, while the read actions rely only on the
 * class-level [Authorize]. The update actions copy the route id into the request before calling
 * the service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Requests;
using elralin.Application.Services;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.AdminControllers
{
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class AgreementController : ControllerBase
    {
        /// <summary>
        /// Backs every action in this controller, including categories and templates; set once by
        /// the constructor.
        /// </summary>
        private readonly IAdminServiceProviderService _service;

        public AgreementController(IAdminServiceProviderService service)
        {
            _service = service;
        }

        /// <summary>
        /// Filters and paging come from the query string bound into GetServiceProviderRequest, and
        /// a success returns a PagedResult of agreement list items inside ApiResponse.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<Shared.Responses.PagedResult<Application.Responses.GetAgreementListResponse>>), 200)]
        [ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetAllAgreementsAsync(
            [FromQuery] GetServiceProviderRequest request)
        {
            var result = await _service.GetAllAgreementsAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Both segments carry a guid constraint, so a non-GUID value fails route matching and
        /// never reaches this action; both ids are passed to the service as given.
        /// </summary>
        [HttpGet("{id:guid}/service-provider/{spId:guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<Application.Responses.GetAgreementDetailsResponse>), 200)]
        public async Task<IActionResult> GetAgreementByIdAsync(Guid id,Guid spId)
        {
            var result = await _service.GetAgreementByIdAsync(id,spId);
            return result.ToActionResult();
        }

        /// <summary>
        /// Binds from multipart/form-data fields, not a JSON body, and requires the Create
        /// permission string.
        /// </summary>
        [HttpPost]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 201)]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Create")]
        public async Task<IActionResult> CreateAgreementAsync([FromForm] CreateAgreementRequest request)
        {
            var result = await _service.CreateAgreementAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("{id:guid}")]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 201)]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Update")]
        public async Task<IActionResult> UpdateAgreementAsync(Guid id, [FromForm] UpdateAgreementRequest request)
        {
            // A null request returns 400 with an ApiResponse before the service is called, so the
            // service never receives null here.
            if (request is null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // The route id overwrites any Id sent in the form, so the agreement updated is always
            // the one named in the URL.
            request.Id = id;
            var result = await _service.UpdateAgreementAsync(request);
            return result.ToActionResult();
        }

        [HttpDelete("{id:guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 204)]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Delete")]
        public async Task<IActionResult> DeleteAgreementAsync(Guid id)
        {
            var result = await _service.DeleteAgreementAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Takes only the agreement id and carries no HasPermission attribute, so only the
        /// class-level [Authorize] applies.
        /// </summary>
        [HttpPost("{id:guid}/resend")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 200)]
        public async Task<IActionResult> ResendAgreementAsync(Guid id)
        {
            var result = await _service.ResendAgreementAsync(id);
            return result.ToActionResult();
        }


       
        /// <summary>
        /// The literal "categories" segment cannot be confused with an agreement id, because the id
        /// routes require a GUID.
        /// </summary>
        [HttpGet("categories")]
        [Produces("application/json")]
        public async Task<IActionResult> GetAllCategoriesAsync()
        {
            var result = await _service.GetAllCategoriesAsync();
            return result.ToActionResult();
        }

        /// <summary>
        /// Unlike agreements and templates, categories are bound from a JSON body rather than from
        /// form data.
        /// </summary>
        [HttpPost("categories")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Create")]
        public async Task<IActionResult> CreateCategoryAsync([FromBody] CreateCategoryRequest request)
        {
            var result = await _service.CreateCategoryAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("categories/{id:guid}")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Update")]
        public async Task<IActionResult> UpdateCategoryAsync(Guid id,[FromBody] UpdateCategoryRequest request)
        {
            if (request is null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // As with agreements, the route id takes precedence over any Id in the body.
            request.Id= id;
            var result = await _service.UpdateCategoryAsync(request);
            return result.ToActionResult();
        }

        [HttpDelete("categories/{id:guid}")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Delete")]
        public async Task<IActionResult> DeleteCategoryAsync(Guid id)
        {
            var result = await _service.DeleteCategoryAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Lists every template with no paging or filter parameters.
        /// </summary>
        [HttpGet("templates")]
        [Produces("application/json")]
        public async Task<IActionResult> GetAllTemplatesAsync()
        {
           var result = await _service.GetAllTemplatesAsync();
            return result.ToActionResult();
        }
        [HttpGet("templates/{id:guid}")]
        [Produces("application/json")]
        public async Task<IActionResult> GetAllTemplateByIdAsync(Guid id)
        {
            var result = await _service.GetAllTemplateByIdAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Templates use multipart/form-data like agreements, so clients post form fields rather
        /// than JSON.
        /// </summary>
        [HttpPost("templates")]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Create")]
        public async Task<IActionResult> CreateTemplateAsync([FromForm] CreateTemplateRequest request)
        {
            var result = await _service.CreateTemplateAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("templates/{id:guid}")]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Update")]
        public async Task<IActionResult> UpdateTemplateAsync(Guid id, [FromForm] UpdateTemplateRequest request)
        {
            if (request is null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            // The route id replaces any Id in the form before the update is sent to the service.
            request.Id = id;
            var result = await _service.UpdateTemplateAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Deletes by route id only; whatever the service result holds becomes the response.
        /// </summary>
        [HttpDelete("templates/{id:guid}")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.ServiceProviderManagement.Delete")]
        public async Task<IActionResult> DeleteTemplateAsync(Guid id)
        {
            var result = await _service.DeleteTemplateAsync(id);
            return result.ToActionResult();
        }
    }
}
