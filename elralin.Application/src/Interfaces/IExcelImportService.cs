/*
 * Declares one call that reads an uploaded Excel file into a list of user-creation requests.
 */
using System.Collections.Generic;
using elralin.Application.Requests.RoleAndPermissionRequests;
using Microsoft.AspNetCore.Http;
using elralin.Shared.Abstractions;

namespace elralin.Application.Interfaces;

public interface IExcelImportService : IAppService
{
    Task<List<CreateUserRequest>> ReadUsersFromExcelAsync(IFormFile file);
}
