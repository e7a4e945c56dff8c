/*
 * [Required] is a DataAnnotations attribute, enforced by DataAnnotations validation, not
 * FluentValidation.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.AspNetCore.Http;


namespace elralin.Application.Requests.Profile
{

    public class ProfilePictureUpdateRequest
    {
        [Required]
        public IFormFile ProfileImage { get; set; }
    }
}
