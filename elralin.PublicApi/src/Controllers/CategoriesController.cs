/*
 * Provides create, read, update and delete over HTTP for categories, for authenticated callers
 * only. Each action forwards its route id, query model or body to the injected category service
 * and converts the returned result into the response. The status codes listed in
 * ProducesResponseType therefore come from what that result carries, not from any branching here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Responses;

namespace elralin.PublicApi.Controllers
{
    /// <summary>
    /// [ApiController] makes invalid [FromQuery] and [FromBody] models return 400 automatically, so
    /// the service only sees requests that passed model validation.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [Authorize]
    public class CategoriesController : ControllerBase
    {
        private readonly ICategoryService _categoryService;

        public CategoriesController(ICategoryService categoryService)
        {
            _categoryService = categoryService;
        }

        /// <summary>
        /// Get all categories.
        /// </summary>
        /// <param name="request">Optional filtering parameters</param>
        /// <returns>List of categories</returns>
        [HttpGet]
        [ProducesResponseType(typeof(ApiResponse<PagedResult<GetCategoryResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> GetAll([FromQuery] GetCategoriesRequest request)
        {
            // Filtering and paging values bind from the query string. When the caller sends none,
            // model binding still creates the request object with its default values.
            return (await _categoryService.GetAllAsync(request)).ToActionResult();
        }

        /// <summary>
        /// Get category by ID.
        /// </summary>
        /// <param name="id">Category unique identifier</param>
        /// <returns>Category details</returns>
        [HttpGet("{id:guid}")]
        [ProducesResponseType(typeof(ApiResponse<GetCategoryResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> GetById(Guid id)
        {
            // This action is reached only when the id segment is a GUID; the route constraint
            // leaves other values unmatched, so routing answers 404. A valid GUID that matches no
            // category is left to the service result.
            return (await _categoryService.GetByIdAsync(id)).ToActionResult();
        }

        /// <summary>
        /// Update an existing category.
        /// </summary>
        /// <param name="id">Category unique identifier</param>
        /// <param name="request">Update information</param>
        /// <returns>Success or error message</returns>
        [HttpPut("{id:guid}")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> Update(Guid id, [FromBody] UpdateCategoryRequest request)
        {
            // The route id overwrites any Id sent in the body, so the URL alone decides which
            // category the service is asked to update. The assignment has to come before the
            // service call for that to hold.
            request.Id = id;
            return (await _categoryService.UpdateAsync(request)).ToActionResult();
        }

        /// <summary>
        /// Create a new category.
        /// </summary>
        /// <param name="request">Category creation information</param>
        /// <returns>Success or error message</returns>
        [HttpPost]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> Create([FromBody] CreateCategoryRequest request)
        {
            // No id comes from the route here, so any identifier for the new category is left to
            // the service.
            return (await _categoryService.CreateAsync(request)).ToActionResult();
        }

        /// <summary>
        /// Delete a category.
        /// </summary>
        /// <param name="id">Category unique identifier</param>
        /// <returns>Success or error message</returns>
        [HttpDelete("{id:guid}")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> Delete(Guid id)
        {
            // As with GetById, only GUID path values reach this action. Whether an unknown id ends
            // in 404 depends on the result the service returns.
            return (await _categoryService.DeleteAsync(id)).ToActionResult();
        }
    }
}
