/*
 * Holds one uploaded file, bound from an HTTP form, for importing users.
 */
using Microsoft.AspNetCore.Http;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class ImportUsers
{
    public IFormFile File { get; set; }
}
