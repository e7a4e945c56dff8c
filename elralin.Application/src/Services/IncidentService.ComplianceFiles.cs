/*
 * Stores an uploaded compliance file in the configured compliance folder under a unique name,
 * returning the stored path and file name. Any failure, including a missing folder setting or an
 * upload error, yields two empty strings, so callers must check for an empty path.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Exceptions;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain;
using elralin.Infrastructure;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Exceptions;
using OneOf;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static Google.Apis.Requests.BatchRequest;


namespace elralin.Application.Services
{
    public partial class IncidentService : IIncidentService, IAppService
    {
        private async Task<(string Path, string FileName)> SaveComplianceFileAsync(Microsoft.AspNetCore.Http.IFormFile file)
        {
            try
            {
                var uploadResult = string.Empty;
                string DocumentPath = "";

                // The GUID prefix keeps two uploads with the same client name from overwriting
                // each other.
                var Guid = System.Guid.NewGuid();
                var filePath = _configuration["FilePaths:ComplianceFiles"];

                // Path.GetFileName drops any directory part of the client-supplied name, so
                // "docs/report.pdf" becomes "<guid>_report.pdf".
                var fileName = Guid.ToString() + "_" + Path.GetFileName(file.FileName);
                DocumentPath = Path.Combine(filePath, fileName);

                await _fileStorage.UploadFileAsync(file, DocumentPath);

                var result = new UploadFileResponse()
                {
                    UploadedFileName = fileName,
                    UploadedFilePath = DocumentPath
                };

                return (DocumentPath, fileName);
            }
            catch (Exception ex)
            {
                // The exception is swallowed, and the empty tuple is the only failure signal.
                return (Path: string.Empty, FileName: string.Empty);
            }
        }
    }
}
