/*
 * Describes an organization chart in two shapes. The first is a recursive tree in HierarchyTree,
 * where each node holds a user, an optional ReportsToId and its DirectReports. The second is a
 * flat Relationships list of manager and reporting-user pairs. HierarchyUserResponse is the shared
 * user shape for nodes, pairs, the CEO and the available-users list.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.OrganizationChartResponses;

public class HierarchyUserResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Designation { get; set; }
}

public class HierarchyNodeResponse
{
    public HierarchyUserResponse User { get; set; }
    /// <summary>
    /// Nullable, so a node can carry no manager above it.
    /// </summary>
    public Guid? ReportsToId { get; set; }
    /// <summary>
    /// Recursion happens through this list. It starts empty, so a leaf node has no children rather
    /// than null.
    /// </summary>
    public List<HierarchyNodeResponse> DirectReports { get; set; } = new List<HierarchyNodeResponse>();
}

public class OrganizationChartResponse
{
    public Guid? Id { get; set; }
    public HierarchyUserResponse Ceo { get; set; }
    public HierarchyNodeResponse HierarchyTree { get; set; }
    /// <summary>
    /// A stored count; this class does not derive it from the tree.
    /// </summary>
    public int TotalUsersInHierarchy { get; set; }
    public List<HierarchyRelationshipResponse> Relationships { get; set; } = new List<HierarchyRelationshipResponse>();
}

public class HierarchyRelationshipResponse
{
    public Guid Id { get; set; }
    public HierarchyUserResponse Manager { get; set; }
    public HierarchyUserResponse ReportingUser { get; set; }
}

public class AvailableUsersResponse
{
    public int TotalCount { get; set; }
    public List<HierarchyUserResponse> Users { get; set; } = new List<HierarchyUserResponse>();
}
