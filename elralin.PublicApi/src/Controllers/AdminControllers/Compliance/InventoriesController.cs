/*
 * Exposes inventory listing, lookup, filtered search, create, update and delete over HTTP. Each
 * action awaits one IInventoryService call and hands its result to ToActionResult, so the status
 * code and body come from that extension rather than from this class. The injected service is the
 * only state the actions share. Reads carry no permission attribute, while the write actions add
 * one.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.AdminControllers.Compliance
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize]
    public class InventoriesController : ControllerBase
    {
        private readonly IInventoryService _inventoryService;

        public InventoriesController(IInventoryService inventoryService)
        {
            _inventoryService = inventoryService;
        }

        [HttpGet("get-all-inventories")]
        [Produces("application/json")]
        public async Task<IActionResult> GetAll()
        {
            var inventory = await _inventoryService.GetAllAsync();
            return inventory.ToActionResult();
        }

        /// <summary>
        /// The id binds from the query string because the route has no id segment, so a call
        /// without it passes Guid.Empty to the service.
        /// </summary>
        [HttpGet("get-inventory-by-id")]
        [Produces("application/json")]
        public async Task<IActionResult> GetById(Guid id)
        {
            var inventory = await _inventoryService.GetByIdAsync(id);

            return inventory.ToActionResult();
        }

        /// <summary>
        /// Filter fields bind from the query string into a new GetInventoriesRequest, so an empty
        /// query yields default values rather than null.
        /// </summary>
        [HttpGet("get-inventory-by-filter")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse<List<Application.Responses.ComplianceManagement.HIPPA_Compliance.InventoryResponse>>), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse<List<Application.Responses.ComplianceManagement.HIPPA_Compliance.InventoryResponse>>), 500)]
        public async Task<IActionResult> GetInventoriesByFilter([FromQuery] GetInventoriesRequest request)
        {
            var inventories = await _inventoryService.GetInventoriesByFilter(request);
            return inventories.ToActionResult();
        }

        /// <summary>
        /// HasPermission names a distinct asset management permission for each write action: Create
        /// here, and Update and Delete below.
        /// </summary>
        [HttpPost("create-inventory")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.AssetManagement.Create")]
        public async Task<IActionResult> Create([FromBody] CreateInventoryRequest request)
        {
            var inventory = await _inventoryService.CreateAsync(request);
            return inventory.ToActionResult();
        }

        [HttpPut("update-inventory")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.AssetManagement.Update")]
        public async Task<IActionResult> Update([FromBody] UpdateInventoryRequest request)
        {
            var result = await _inventoryService.UpdateAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// As in GetById, the id comes from the query string, and omitting it deletes by
        /// Guid.Empty.
        /// </summary>
        [HttpDelete("delete-inventory")]
        [Produces("application/json")]
        [HasPermission("ComplianceProgram.HIPACompliance.AssetManagement.Delete")]
        public async Task<IActionResult> Delete(Guid id)
        {
            var result = await _inventoryService.DeleteAsync(id);
            return result.ToActionResult();
        }

    }
}
