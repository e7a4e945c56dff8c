/*
 * Holds the location status enum and the attachment owner type names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum LocationStatusTypes
    {
        [Display(Name = "Active")]
        Active,
        [Display(Name = "Inactive")]
        Inactive
    }

    /// <summary>
    /// Each constant equals its own name through nameof, so User is "User".
    /// </summary>
    public static class MediaAttachmentTypes
    {
        public const string User = nameof(User);
        public const string Organization = nameof(Organization);
    }
}
