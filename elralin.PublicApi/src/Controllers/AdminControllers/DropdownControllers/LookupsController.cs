/*
 * Serves read-only dropdown lookup lists over HTTP GET. Each action awaits one service call, which
 * takes either no argument or a single enum filter, and hands the result to the ToActionResult
 * extension. Every action except the compliance-officers one reads from the lookup service; that
 * one reads from the incident service. The controller keeps no state beyond the two injected
 * services, so the actions can be called in any order and each request stands alone. Most actions
 * also carry the configurations.category.view HasPermission check. The learning-path,
 * service-provider, service-provider-template and compliance-officer actions declare none.
 */
using elralin.Application.Interfaces;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Shared.Result;


namespace elralin.PublicApi.Controllers.AdminControllers.DropdownControllers
{
    /// <summary>
    /// The [controller] token resolves to Lookups, so GetUsersAsync, for example, answers GET
    /// api/Lookups/users. Authorize applies to every action here, in addition to any per-action
    /// HasPermission attribute.
    /// </summary>
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class LookupsController : ControllerBase
    {
        /// <summary>
        /// Source for every lookup except compliance officers. It is set once in the constructor,
        /// and readonly keeps it from being reassigned.
        /// </summary>
        private readonly ILookupService _service;
        /// <summary>
        /// Used only by GetComplianceOfficers.
        /// </summary>
        private readonly IIncidentService _incidentService;
        /// <summary>
        /// The dependency injection container supplies both services. If either is not registered,
        /// activating the controller fails before any action runs.
        /// </summary>
        public LookupsController(ILookupService service, IIncidentService incidentService)
        {
            _service = service;
            _incidentService = incidentService;
        }

        /// <summary>
        /// Get a view of All Users
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("users")]
        [Produces("application/json")]
        [HasPermission("configurations.category.view")]
        public async Task<IActionResult> GetUsersAsync()
        {
            // The service result is passed to ToActionResult as is, whether it reports success or
            // failure; this action adds no filtering or shaping.
            var response = await _service.GetUsersAsync();

            // Every action in this controller ends with this call, so any change to how results
            // become HTTP status codes and bodies belongs in that extension rather than in the
            // actions.
            return response.ToActionResult();
        }
        /// <summary>
        /// Get a view of All Teams
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("teams")]
        [Produces("application/json")]
        [HasPermission("configurations.category.view")]
        public async Task<IActionResult> GetTeamsAsync()
        {
            // Takes no arguments, like the users lookup. Any filtering or ordering of teams
            // happens inside the service.
            var response = await _service.GetTeamsAsync();

            return response.ToActionResult();
        }
        /// <summary>
        /// Get a view of All Roles
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("roles")]
        [Produces("application/json")]
        [HasPermission("configurations.category.view")]

        public async Task<IActionResult> GetRolesAsync()
        {
            // The declared 200 payload is LookupResponse items. The compliance-roles action
            // declares RoleUsersResponse instead, so the two role lists do not share a shape.
            var response = await _service.GetRolesAsync();

            return response.ToActionResult();
        }
        /// <summary>
        /// Get a view of All Locations
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("locations")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetLocationsAsync()
        {
            // Passes no arguments; which locations are included is decided entirely by the
            // service.
            var response = await _service.GetLocationsAsync();

            return response.ToActionResult();
        }
        /// <summary>
        /// Get a view of All Departments
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("departments")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetDepartmentsAsync()
        {
            // Same parameterless pattern; the list's contents and order come from the service.
            var response = await _service.GetDepartmentsAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of All KnowledgeAssessments
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("knowledge-assessments")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetKnowledgeAssessmentsAsync()
        {
            // The route is kebab case, GET api/Lookups/knowledge-assessments, while the C# method
            // name is Pascal case.
            var response = await _service.GetKnowledgeAssessmentsAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of LearningPaths
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("learning-paths")]
        [Produces("application/json")]
        public async Task<IActionResult> GetLearningPathsAsync()
        {
            // This action has no HasPermission attribute, so any caller that passes the
            // class-level Authorize reaches this call.
            var response = await _service.GetLearningPathsAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Service Providers
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("service-providers")]
        [Produces("application/json")]
        public async Task<IActionResult> GetServiceProvidersAsync()
        {
            // Like the learning-path lookup, this action carries no HasPermission attribute,
            // unlike the service-provider-categories action below.
            var response = await _service.GetServiceProvidersAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// This action has no summary comment and, like the two before it, no HasPermission
        /// attribute. It answers GET api/Lookups/service-provider-templates.
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("service-provider-templates")]
        [Produces("application/json")]
        public async Task<IActionResult> GetServiceProviderTemplatesAsync()
        {
            var response = await _service.GetServiceProviderTemplatesAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Service Provider Categories
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("service-provider-categories")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetServiceProviderCategoriesAsync()
        {
            // Unlike the service-provider and template lists above, this category list requires
            // configurations.category.view.
            var response = await _service.GetServiceProviderCategoriesAsync();

            return response.ToActionResult();
        }
        /// <summary>
        /// Get a view of All Trainings By Type
        /// </summary>
        /// <param name="type">The training category</param>
        [HasPermission("configurations.category.view")]
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("trainings/{type}")]
        [Produces("application/json")]
        public async Task<IActionResult> GetTrainingsAsync(TrainingCategoryEnum type)
        {
            // type is bound from the route segment, as either an enum name or a defined numeric
            // value. Because of [ApiController], a segment that cannot bind to
            // TrainingCategoryEnum produces a 400 response before this line runs.
            var response = await _service.GetTrainingsAsync(type);

            return response.ToActionResult();
        }
        /// <summary>
        /// Get a view of Compliance Roles
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.RoleUsersResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-compliance-roles")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetComplianceRoles()
        {
            // The declared 200 payload is RoleUsersResponse rather than LookupResponse, so clients
            // cannot treat this list like the other dropdowns.
            var response = await _service.GetComplianceRolesAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Compliance Users
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-compliance-users")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetComplianceUsers()
        {
            // Declares LookupResponse items, while the compliance-roles action declares a
            // different response type.
            var response = await _service.GetComplianceUsersAsync();

            return response.ToActionResult();
        }


        /// <summary>
        /// Get a view of Investigator
        /// Investigators are of types Internal|External
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-investigators")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetInvestigatorsAsync([FromQuery]InvestigatorTypeEnum investigatorType)
        {
            // investigatorType comes from the query string, as ?investigatorType= followed by an
            // enum name or number. It is handed to the service unchanged to select which
            // investigators to list. An unbindable value is rejected with a 400 response through
            // [ApiController].
            var response = await _service.GetInvestigatorsAsync(investigatorType);

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Incident Categories
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-incident-categories")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetIncidentCategories()
        {
            // Incident categories come from the lookup service, not from the injected incident
            // service.
            var response = await _service.GetIncidentCategoriesAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Policy Types{New,Revised,Obsolete}
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-policy-types")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetPolicyTypes()
        {
            // Parameterless; the set of policy types returned is whatever the service provides.
            var response = await _service.GetPolicyTypesAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Policy Categories
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-policy-categories")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetPolicyCategories()
        {
            // Uses the same permission and response shape as the other category lookups.
            var response = await _service.GetPolicyCategoriesAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Compliance Categories
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.LookupResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("categories")]
        [HasPermission("configurations.category.view")]
        [Produces("application/json")]
        public async Task<IActionResult> GetCategories()
        {
            // The route has no get- prefix, so the full path is GET api/Lookups/categories, next
            // to siblings such as get-policy-categories.
            var response = await _service.GetCategoriesAsync();

            return response.ToActionResult();
        }

        /// <summary>
        /// Get a view of Compliance Officers
        /// </summary>
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.ComplianceManagement.ComplianceOfficerResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HttpGet("get-compliance-officers")]
        [Produces("application/json")]
        public async Task<IActionResult> GetComplianceOfficers()
        {
            // This is the only call routed to _incidentService. The declared 200 payload is
            // ComplianceOfficerResponse items, and the action has no HasPermission attribute.
            var response = await _incidentService.GetComplianceOfficersAsync();

            // Ends like every other action, so results from both services go through the same
            // conversion to an HTTP response.
            return response.ToActionResult();
        }


    }
}
