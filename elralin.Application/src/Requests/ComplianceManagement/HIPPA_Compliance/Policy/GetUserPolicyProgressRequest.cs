/*
 * Paged query that names one policy by PolicyId, with an Attested flag.
 */
using elralin.Application.Contracts;
using System;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
public class GetUserPolicyProgressRequest : PagedRequest
{
    public Guid PolicyId { get; set; }
    public bool Attested { get; set; }
}
