/*
 * Describes one uploaded HIPAA agreement: its optional type, the file link and name, both
 * defaulting to empty strings, and an optional creation time.
 */
using elralin.Shared.Enums.ComplianceManagement;
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class HipaaAgreementResponse
    {
        public HipaaAgreementTypeEnum? AgreementType { get; set; }
        public string FileUrl { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public DateTime? CreatedAt { get; set; }
    }
}
