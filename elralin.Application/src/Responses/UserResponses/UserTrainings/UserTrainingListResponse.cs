/*
 * One row in a user's training list. It gives the training id and a separate assignment id, the
 * title, who assigned it and to whom, the assignment time as preformatted strings, status text,
 * download flags, a certificate URL and the categories.
 */
using elralin.Application.Responses.UserResponses;
using elralin.Shared.Enums.Training;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.UserResponses.UserTrainings;
public class UserTrainingListResponse
{
    public Guid Id { get; set; }
    /// <summary>
    /// A second non-nullable GUID, distinct from Id.
    /// </summary>
    public Guid AssignedTrainingId { get; set; }

    public string Title { get; set; }
    public string AssignedByName { get; set; }
    public string AssignedToName { get; set; }
    public string AssignedAt { get; set; }
    public string AssignedAtDate { get; set; }
    public string AssignedAtTime { get; set; }
    public string Status { get; set; }
    public bool IsTrainingDownloadEnabled { get; set; }
    public bool IsCertAttestationDownloadEnabled { get; set; }
    public string CertificateUrl { get; set; }
    public ICollection<GetCategoryResponse> Categories { get; set; }
}
