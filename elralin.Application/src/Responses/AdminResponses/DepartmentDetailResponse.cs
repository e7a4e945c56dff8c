/*
 * Holds the stored fields of one department, with the creation time as a raw DateTime rather than
 * formatted text.
 */
using System;

namespace elralin.Application.Responses.AdminResponses
{
    public class DepartmentDetailResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = null!;
        public Guid CreatedById { get; set; }
        public DateTime CreatedAt { get; set; }
        public bool IsDeleted { get; set; }
    }
}
