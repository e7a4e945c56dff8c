/*
 * Registers AutoMapper maps from organization, location, department, user, team, certificate and
 * training entities to response types, as one part of the partial mapper profile; the maps exist
 * only once ConfigureOrganizationMaps runs during profile setup. Most maps copy same-named
 * members, while explicit members flatten nested values, turn join collections into id and name
 * pairs, and render enums as text.
 */
using AutoMapper;

using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.CertificateResponses;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Application.Mapper;

public partial class DomainToResponseMapper : Profile
{

    private void ConfigureOrganizationMaps()
    {

        // Email is not a direct member, so it is read through the owning User's Email value and
        // its Address.
        CreateMap<Organization, OrganizationDetailResponse>().ForMember(des => des.Email, opt => opt.MapFrom(src => src.User.Email.Address));

        CreateMap<Location, LocationDetailResponse>();


        CreateMap<Location, LocationListItemResponse>();


        // A null or empty join collection yields null rather than an empty list. Each entry takes
        // its id from the join row and its Name from the Team or Location navigation, which
        // therefore must be loaded.
        CreateMap<Department, DepartmentListItemResponse>()
            .ForMember(des => des.Teams, opt => opt.MapFrom(src => src.DepartmentTeams != null && src.DepartmentTeams.Any() ? src.DepartmentTeams.Select(q => new DepartmentListTeam { Id = q.TeamId, Name = q.Team.Name }).ToList() : null))
            .ForMember(des => des.Locations, opt => opt.MapFrom(src => src.DepartmentLocations != null && src.DepartmentLocations.Any() ? src.DepartmentLocations.Select(q => new DepartmentListLocation { Id = q.LocationId, Name = q.Location.Name }).ToList() : null));

        #region Role and Permission Mapping

        // RoleId takes only the first role link, or Guid.Empty when there are none. Teams is built
        // as a list, while Departments and Locations are assigned as unmaterialised Select
        // sequences.
        CreateMap<User, UserListItemResponse>()
            .ForMember(des => des.Email, opt => opt.MapFrom(src => src.Email.Address))
            .ForMember(des => des.RoleId, opt => opt.MapFrom(src => src.UserRoles != null && src.UserRoles.Any() ? src.UserRoles.FirstOrDefault()!.Role.Id : Guid.Empty))
            .ForMember(des => des.Teams, opt => opt.MapFrom(src => src.TeamUsers != null && src.TeamUsers.Any() ? src.TeamUsers.Select(query => new UserListItemTeamListResponse { Id = query.Team.Id, Name = query.Team.Name }).ToList() : null))
            .ForMember(des => des.Departments, opt => opt.MapFrom(src => src.UserDepartments != null && src.UserDepartments.Any() ? src.UserDepartments.Select(query => new UserListItemDepartmentListResponse { Id = query.Department.Id, Name = query.Department.Name }) : null))
            .ForMember(des => des.Locations, opt => opt.MapFrom(src => src.UserLocations != null && src.UserLocations.Any() ? src.UserLocations.Select(query => new UserListItemLocationListResponse { Id = query.Location.Id, Name = query.Location.Name }) : null));

        CreateMap<Team, TeamListItemResponse>();
        #endregion
        CreateMap<Certificate, CertificateListResponse>();

        CreateMap<Certificate, CertificateDetailResponse>();



        // Status, AssigneeType and InitiatedType go out as their enum member names through
        // ToString rather than as numeric values.
        CreateMap<Training, TrainingListResponse>()
            .ForMember(des => des.Status, opt => opt.MapFrom(src => src.Status.ToString()))
            .ForMember(des => des.AssigneeType, opt => opt.MapFrom(src => src.AssigneeType.ToString()))
            .ForMember(des => des.InitiatedType, opt => opt.MapFrom(src => src.InitiatedType.ToString()));

    }
    }
