/*
 * Groups an incident's investigation notes, reusing InvestigationNoteResponse, with its uploaded
 * files; each file holds a name, URL, upload time and uploader, and both lists start empty.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class InvestigationResponse
    {
        public Guid IncidentId { get; set; }
        public List<InvestigationNoteResponse> Notes { get; set; } = new();
        public List<InvestigationFileResponse> Files { get; set; } = new();
    }

    public class InvestigationFileResponse
    {
        public Guid Id { get; set; }
        public string? FileName { get; set; }
        public string? FileUrl { get; set; }
        public DateTime UploadedAt { get; set; }
        public string? UploadedBy { get; set; }
    }
}
