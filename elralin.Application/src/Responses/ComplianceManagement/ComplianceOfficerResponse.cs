/*
 * Shapes compliance officers for output. Each entry carries an id, an optional name and role, and
 * an OfficerType, and the list response holds entries in separate primary and secondary lists.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class ComplianceOfficerResponse
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? Role { get; set; }
        public ComplianceOfficerTypeEnum OfficerType { get; set; }
    }

    public class ComplianceOfficersListResponse
    {
        /// <summary>
        /// Both lists start empty rather than null, so readers can enumerate them without a null
        /// check unless a caller assigns null.
        /// </summary>
        public List<ComplianceOfficerResponse> PrimaryOfficers { get; set; } = new();
        public List<ComplianceOfficerResponse> SecondaryOfficers { get; set; } = new();
    }
}
