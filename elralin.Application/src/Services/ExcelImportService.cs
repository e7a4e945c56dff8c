/*
 * Turns an uploaded .xlsx sheet into a list of CreateUserRequest objects for bulk user creation.
 * ReadUsersFromExcelAsync checks the file and confirms the current user exists. It then gets a
 * parent id from the injected parent service and limits the role, team, department and location
 * lookups to records owned by that parent. It reads the first worksheet, maps header text to
 * column indexes, requires FirstName, Email and RoleName columns, and builds one request per
 * usable row. ParseCollection splits the multi-value cells, and names from the sheet are then
 * replaced with matching entity ids.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using OfficeOpenXml; // EPPlus Namespace
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentEmail.Core;
using elralin.Application.Interfaces;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Data.Context;

namespace elralin.Application.Services
{
    public class ExcelImportService : IExcelImportService, elralin.Shared.Abstractions.IAppService
    {
        private readonly DatabaseContext _context;

        private readonly ICurrentUserProvider _currentUser;

        private readonly elralin.Shared.Abstractions.IExtractParentService _extractParent;

        public ExcelImportService(DatabaseContext _context, ICurrentUserProvider _currentUser, elralin.Shared.Abstractions.IExtractParentService _extractParent)
        {
            this._context = _context;
            this._currentUser = _currentUser;
            this._extractParent = _extractParent;
        }

        public async Task<List<CreateUserRequest>> ReadUsersFromExcelAsync(IFormFile file)
        {
            var usersToImport = new List<CreateUserRequest>();
            // These checks run before any database access, so a bad upload fails without querying.
            if (file == null || file.Length == 0) throw new ArgumentException("The uploaded file is empty or null.");
            if (!Path.GetExtension(file.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Only Excel files (.xlsx) are supported.");

            var userInfo = _currentUser.GetCurrentUser();
            var isExistUserInfo = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            // If the signed-in user has no row in Users, the import returns an empty list instead
            // of throwing.
            if (isExistUserInfo == null) return new List<CreateUserRequest>();

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // These are unexecuted queries. Each FirstOrDefault against them below sends its own
            // database query, so a row listing three teams costs three team lookups.
            var roles = _context.Roles.Where(r => r.UserId == parentId);
            var teams = _context.Teams.Where(t => t.UserId == parentId);
            var departments = _context.Departments.Where(d => d.UserId == parentId);
            var locations = _context.Locations.Where(l => l.UserId == parentId);

            using (var stream = new MemoryStream())
            {
                // The upload is copied into memory so EPPlus can open it as a package.
                await file.CopyToAsync(stream);
                using (var package = new ExcelPackage(stream))
                {
                    var worksheet = package.Workbook.Worksheets.FirstOrDefault();
                    if (worksheet == null) throw new InvalidDataException("The Excel file does not contain any worksheets.");

                    var rowCount = worksheet.Dimension.Rows;
                    int headerRow = 1;
                    // Keys ignore case, so a header "email" satisfies "Email". If two columns have
                    // the same header text, the later column wins because the assignment
                    // overwrites the earlier one.
                    var headers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    for (int col = worksheet.Dimension.Start.Column; col <= worksheet.Dimension.End.Column; col++)
                    {
                        var headerText = worksheet.Cells[headerRow, col].Value?.ToString().Trim();
                        if (!string.IsNullOrEmpty(headerText)) headers[headerText] = col;
                    }

                    var requiredHeaders = new[] { "FirstName", "Email", "RoleName" };
                    foreach (var reqHeader in requiredHeaders)
                    {
                        if (!headers.ContainsKey(reqHeader))
                            throw new InvalidDataException($"Missing required column: '{reqHeader}'. Please ensure the headers are correct.");
                    }

                    // A missing optional column and an empty cell both read as the empty string,
                    // so callers never get null from it.
                    string GetCellValue(string header, int row) =>
                        headers.ContainsKey(header) ? worksheet.Cells[row, headers[header]].Value?.ToString().Trim() ?? string.Empty : string.Empty;

                    for (int row = headerRow + 1; row <= rowCount; row++)
                    {
                        var email = GetCellValue("Email", row);
                        var firstName = GetCellValue("FirstName", row);

                        // Rows without both Email and FirstName are skipped silently, with no
                        // error or report.
                        if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(firstName))
                        {
                            // At this point RoleId and the Team, Department and Location ids hold
                            // the names typed in the sheet. The lines below swap them for database
                            // ids.
                            var userRequest = new CreateUserRequest
                            {
                                FirstName = GetCellValue("FirstName", row),
                                LastName = GetCellValue("LastName", row),
                                Email = GetCellValue("Email", row),
                                CountryCode = GetCellValue("CountryCode", row),
                                PhoneNumber = GetCellValue("PhoneNumber", row),
                                RoleId = GetCellValue("RoleName", row),
                                Designation = GetCellValue("Designation", row),
                                Teams = ParseCollection(GetCellValue("Teams", row), t => new CreateUserTeamRequest { TeamId = t }),
                                Departments = ParseCollection(GetCellValue("Departments", row), d => new CreateUserDepartmentRequest { DepartmentId = d }),
                                Locations = ParseCollection(GetCellValue("Locations", row), l => new CreateUserLocationRequest { LocationId = l })
                            };

                            // A role name with no match among the parent's roles leaves RoleId
                            // null, and the request is still added.
                            userRequest.RoleId = roles.FirstOrDefault(x => x.Name == userRequest.RoleId)?.Id.ToString();

                            // Each item is resolved the same way. An unknown name gives a null id,
                            // but the item stays in the collection.
                            userRequest.Teams.ForEach(t => t.TeamId = teams.FirstOrDefault(x => x.Name == t.TeamId)?.Id.ToString());
                            userRequest.Departments.ForEach(d => d.DepartmentId = departments.FirstOrDefault(x => x.Name == d.DepartmentId)?.Id.ToString());
                            userRequest.Locations.ForEach(l => l.LocationId = locations.FirstOrDefault(x => x.Name == l.LocationId)?.Id.ToString());

                            usersToImport.Add(userRequest);
                        }
                    }
                }
            }
            return usersToImport;
        }

        /// <summary>
        /// Example: "Sales; ,Ops" splits into "Sales", " " and "Ops". Trimming then empties the
        /// middle entry and the filter drops it, so the factory builds two items. Blank or
        /// whitespace-only input returns an empty list.
        /// </summary>
        private ICollection<T> ParseCollection<T>(string csvValue, Func<string, T> factory)
        {
            if (string.IsNullOrWhiteSpace(csvValue)) return new List<T>();
            return csvValue.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                           .Select(s => s.Trim())
                           .Where(s => !string.IsNullOrEmpty(s))
                           .Select(factory)
                           .ToList();
        }
    }
}
