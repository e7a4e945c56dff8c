/*
 * Incident categories numbered 0 to 4, with Other last; the Display names hold the full readable
 * titles.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace elralin.Shared.Enums.ComplianceManagement;

public enum IncidentCategoryEnum
{
    /// <summary>
    /// Values are positional, so inserting a member before Other shifts the numbers of the members
    /// after it.
    /// </summary>
    [Display(Name = "Erroneous Release of Information by Fax, Phone or Email")]
    ErroneousReleaseOfInformationByFaxPhoneOrEmail,
    [Display(Name = "Erroneous Release of Information by US Mail, FedEx, or other Courier services")]
    ErroneousReleaseOfInformationbyUSMailFedExOrOtherCourierServices,
    [Display(Name = "Unauthorized Disclosure of PHI (either electronic or not) to an Unauthorized Party")]
    UnauthorizedDisclosureOfPHIToAnUnauthorizedParty,
    [Display(Name = "Incidental Exposure of PHI in any other Manner")]
    IncidentalExposureOfPHIInAnyOtherManner,
    [Display(Name = "Other")]
    Other
}
