/*
 * Defines user shapes for role and permission screens. The detail view lists teams, departments
 * and locations as plain names. The list-row view gives each of these as an id and name pair and
 * adds a role id and phone fields. The simple shape keeps only id, name, designation and the 2FA
 * flag.
 */
using elralin.Shared.Enums;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.RoleAndPermissionResponse;
public class UserDetailResponse
{
    public Guid Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// Role holds a single name while Roles lists full role entries. Both are set by the builder,
    /// and nothing here keeps them in step.
    /// </summary>
    public string Role { get; set; }
    public ICollection<RoleResponse> Roles { get; set; }
    public ICollection<string> Teams { get; set; }
    public ICollection<string> Departments { get; set; }
    public ICollection<string> Locations { get; set; }
    public string Designation { get; set; }
    /// <summary>
    /// Status is free text, not an enum.
    /// </summary>
    public string Status { get; set; }
    public bool IsDeleted { get; set; }

    public bool Is2FaEnabled { get; set; }
}
public class UserListItemResponse
{
    public Guid Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Role { get; set; }
    public Guid RoleId { get; set; }
    public string CountryCode { get; set; }
    public string PhoneNumber { get; set; }
    public string Designation { get; set; }
    /// <summary>
    /// Unlike the detail view, each team, department and location here carries its own id alongside
    /// the name.
    /// </summary>
    public ICollection<UserListItemTeamListResponse> Teams { get; set; }
    public ICollection<UserListItemDepartmentListResponse> Departments { get; set; }
    public ICollection<UserListItemLocationListResponse> Locations { get; set; }
    public string Status { get; set; }
    public bool IsDeleted { get; set; }
}
public class UserListItemTeamListResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
public class UserListItemDepartmentListResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
public class UserListItemLocationListResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// The smallest user shape, with one combined Name instead of first and last names.
/// </summary>
public class UserListSimpleResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Designation { get; set; }
    public bool Is2FaEnabled { get; set; }
}
