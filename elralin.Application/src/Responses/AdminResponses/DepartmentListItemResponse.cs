/*
 * Describes one department row in an admin list: its timestamps as optional pre-formatted strings
 * split into date and time parts, plus the ids and names of its teams and locations.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.AdminResponses
{
    public class DepartmentListItemResponse
    {
        public Guid Id { get; set; }
        /// <summary>
        /// The null! initializer only silences the nullable warning, so an unset Name is still null
        /// at run time.
        /// </summary>
        public string Name { get; set; } = null!;
        public Guid CreatedById { get; set; }
        public string? CreatedAt { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }
        public string? UpdatedAt { get; set; }
        public string? UpdatedAtDate { get; set; }
        public string? UpdatedAtTime { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedByName { get; set; } = null!;
        public ICollection<DepartmentListTeam> Teams { get; set; }
        public ICollection<DepartmentListLocation> Locations { get; set; }
    }

    public class DepartmentListTeam
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class DepartmentListLocation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
