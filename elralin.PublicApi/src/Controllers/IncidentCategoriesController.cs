/*
 * Exposes create, read, update and delete endpoints for incident categories under
 * api/IncidentCategories, each requiring an authenticated caller. Every action awaits one call on
 * the injected IIncidentCategoryService and hands the result to ToActionResult, so status codes
 * and bodies come from the service result and that extension, not from this class. The controller
 * keeps no state beyond the service reference.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;

namespace elralin.PublicApi.Controllers
{

    [ApiController]
    [Route("api/[controller]")]
    [Authorize]
    public class IncidentCategoriesController : ControllerBase
    {
        /// <summary>
        /// Supplied through the constructor, and each action delegates to it.
        /// </summary>
        private readonly IIncidentCategoryService _incidentCategoryService;

        public IncidentCategoriesController(IIncidentCategoryService incidentCategoryService)
        {
            _incidentCategoryService = incidentCategoryService;
        }

        [HttpGet("get-all-incident-categories")]
        [Produces("application/json")]        
        public async Task<IActionResult> GetAll()
        {
            var result = await _incidentCategoryService.GetAllAsync();
            return result.ToActionResult();
        }

        /// <summary>
        /// The route has no placeholder for the id, so it is read from the query string, as in
        /// get-incident-category-by-id?id=...; a value that does not parse as a Guid fails model
        /// binding, and [ApiController] answers 400 before the method runs.
        /// </summary>
        [HttpGet("get-incident-category-by-id")]
        [Produces("application/json")]               
        public async Task<IActionResult> GetById(Guid id)
        {
            var result = await _incidentCategoryService.GetByIdAsync(id);
            return result.ToActionResult();
        }

        [HttpPost("create-incident-category")]
        [Produces("application/json")]      
        public async Task<IActionResult> Create([FromBody] CreateIncidentCategoryRequest request)
        {
            var result = await _incidentCategoryService.CreateAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("update-incident-category")]
        [Produces("application/json")]        
        public async Task<IActionResult> Update([FromBody] UpdateIncidentCategoryRequest request)
        {
            var result = await _incidentCategoryService.UpdateAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// As in GetById, the id comes from the query string, not from the route or the body.
        /// </summary>
        [HttpDelete("delete-incident-category")]
        [Produces("application/json")]             
        public async Task<IActionResult> Delete(Guid id)
        {
            var result = await _incidentCategoryService.DeleteAsync(id);
            return result.ToActionResult();
        }
    }
}
