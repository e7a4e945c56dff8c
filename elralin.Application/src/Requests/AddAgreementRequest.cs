/*
 * Carries the inputs for adding an agreement, whose content can come from uploaded files, an embed
 * link or body text, with an optional template and recipient; nothing here validates them.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Enums;
using System;
using System.Collections.Generic;

namespace elralin.Application.Requests
{
    public class AddAgreementRequest
    {
        public string Title { get; set; }
        public AgreementTypeEnum Type { get; set; }
        public List<IFormFile>? UploadFiles { get; set; }
        public string? EmbedLink { get; set; }
        public string? Body { get; set; }
        public bool IsDraft { get; set; } = true;
        public Guid? TemplateId { get; set; }

        public string? RecipientEmail { get; set; }
        public ServiceProviderUploadTypeEnum UploadType { get; set; } = ServiceProviderUploadTypeEnum.Upload;
    }
}
