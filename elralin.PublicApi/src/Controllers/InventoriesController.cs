/*
 * Exposes create, read, update and delete endpoints under api/Inventories for inventory records in
 * the compliance asset-management area. Each one delegates to the inventory service and converts
 * its result with ToActionResult. Every route uses a fixed action name rather than a resource
 * path, so ids travel in the query string or the request body instead of the URL path.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Responses;

namespace elralin.PublicApi.Controllers;

/// <summary>
/// Every action here requires an authenticated user; creating, updating and deleting also need the
/// matching asset management permission, while reads need none.
/// </summary>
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
        var result = await _inventoryService.GetAllAsync();
        return result.ToActionResult();
    }

    /// <summary>
    /// With no route template for id, the Guid binds from the query string, for example
    /// get-inventory-by-id?id=&lt;guid&gt;.
    /// </summary>
    [HttpGet("get-inventory-by-id")]
    [Produces("application/json")]
    public async Task<IActionResult> GetById(Guid id)
    {
        var result = await _inventoryService.GetByIdAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Filter fields are bound from the query string into GetInventoriesRequest, and the matching
    /// items come back as a list of InventoryResponse.
    /// </summary>
    [HttpGet("get-inventory-by-filter")]
    [ProducesResponseType(typeof(ApiResponse<List<InventoryResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse<List<InventoryResponse>>), StatusCodes.Status500InternalServerError)]
    [Produces("application/json")]
    public async Task<IActionResult> GetInventoriesByFilter([FromQuery] GetInventoriesRequest request)
    {
        var result = await _inventoryService.GetInventoriesByFilter(request);
        return result.ToActionResult();
    }

    [HttpPost("create-inventory")]
    [Produces("application/json")]
    [HasPermission("ComplianceProgram.HIPACompliance.AssetManagement.Create")]
    public async Task<IActionResult> Create([FromBody] CreateInventoryRequest request)
    {
        var result = await _inventoryService.CreateAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// The record to change is identified inside the JSON body, not in the route, so the id comes
    /// from UpdateInventoryRequest.
    /// </summary>
    [HttpPut("update-inventory")]
    [Produces("application/json")]
    [HasPermission("ComplianceProgram.HIPACompliance.AssetManagement.Update")]
    public async Task<IActionResult> Update([FromBody] UpdateInventoryRequest request)
    {
        var result = await _inventoryService.UpdateAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// As with GetById, the id is read from the query string, for example
    /// delete-inventory?id=&lt;guid&gt;.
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
