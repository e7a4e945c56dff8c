/*
 * Registers AutoMapper maps that turn learning, assessment, training, learning path, location,
 * user and permission entities into response models. ConfigureLearningModuleMaps adds these maps
 * to the profile, so it has to run while the profile is being built, before any configuration made
 * from it is used. Most members copy across by name. The rest are computed inline, delegated to
 * resolver classes, marked for explicit expansion in queryable projections, or ignored so the
 * caller can fill them. The DockModuleModel maps call each other through their Children members,
 * which builds a nested menu tree from a module down to its activity contents and index entries.
 */
using AutoMapper;
using AutoMapper.EquivalencyExpression;
using elralin.Application.Resolver;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.DepartmentResponse;
using elralin.Application.Responses.AdminResponses.FileUploadResponses;
using elralin.Application.Responses.AdminResponses.FileUploadResponses.UploadFileResponse;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Application.Responses.AdminResponses.LearningModuleResponses;
using elralin.Application.Responses.AdminResponses.LocationAndOrganisationalUnits;
using elralin.Application.Responses.AdminResponses.TrainingCategories;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.OrganisationComplianceCentre;
using elralin.Application.Responses.OrganisationComplianceCentre.TrainingCertificateResponses;
using elralin.Application.Responses.OrganisationComplianceCentre.TrainingResponses;
using elralin.Application.Responses.PassengerResponses;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Application.Responses.SubscriberComplianceCentre.CategoryResponse;
using elralin.Application.Responses.SubscriberComplianceCentre.InductionTutorialResponse;
using elralin.Application.Responses.SubscriberComplianceCentre.LearningResponse;
using elralin.Application.Responses.SubscriberComplianceCentre.LessonResponse;
using elralin.Application.Responses.SubscriberComplianceCentre.RuleResponse;
using elralin.Application.Responses.SubscriberComplianceCentre.TrainingResponse;
using elralin.Application.Responses.ThirdPartyTrainingResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.AuditLogAggregate;
using elralin.Domain.Entities.DepartmentAggregate;
using elralin.Domain.Entities.DepartmentAggregate.Collection;
using elralin.Domain.Entities.FileUploadAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.LocationAggregate;
using elralin.Domain.Entities.OrganisationComplianceCentreAggregate.TrainingCertificateAggregate;
using elralin.Domain.Entities.OrganisationComplianceCentreAggregate.UserTrainingAttendanceAggregate;
using elralin.Domain.Entities.OrganisationComplianceCentreAggregate.UserTrainingFeedbackAggregate;
using elralin.Domain.Entities.PassengerCaseAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.RuleAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingCategoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Constants;

namespace elralin.Application.Mapper
{
    public partial class DomainToResponseMapper : Profile
    {
        /// <summary>
        /// Holds every map for this part of the profile. Each CreateMap call only registers a rule,
        /// and AutoMapper runs the rules later when Map or ProjectTo is called.
        /// </summary>
        private void ConfigureLearningModuleMaps()
        {

            // TrainingContentsToShow becomes a list of module Ids only, not the nested objects, so
            // the response holds references rather than full content.
            CreateMap<LearningModule, GetLearningModuleResponse>()
        .ForMember(d => d.TrainingContentsToShow, opt =>
        {
            opt.MapFrom(x => x.TrainingContentsToShow.Select(p => p.Module.Id));
        });

            // The detail response reduces three relationships to Id lists: the shown training
            // contents, the child modules and the parent modules. For example, a module with two
            // children and one parent gives ChildModuleIds with two entries and ParentModuleIds
            // with one.
            CreateMap<LearningModule, LearningModuleDetailResponse>()
           .ForMember(d => d.TrainingContentsToShow, opt =>
           {
               opt.MapFrom(x => x.TrainingContentsToShow.Select(p => p.Module.Id));
           })
           .ForMember(d => d.ChildModuleIds, opt =>
           {
               opt.MapFrom(x => x.ChildModules.Select(p => p.Id));
           })
           .ForMember(d => d.ParentModuleIds, opt =>
           {
               opt.MapFrom(x => x.ParentModules.Select(p => p.Id));
           });

            CreateMap<Temp_KnowledgeAssessment, Temp_KnowledgeAssessmentResponse>();
            CreateMap<Temp_KnowledgeAssessment, Temp_KnowledgeAssessmentResponse>();
            // CategoryIds is filled by KnowledgeAssessmentCategoryResolver instead of by name
            // matching. All other members of the response copy by name.
            CreateMap<KnowledgeAssessment, KnowledgeAssessmentResponse>().ForMember(x => x.CategoryIds, opt =>
            {
                opt.MapFrom<KnowledgeAssessmentCategoryResolver>();
            });
            // The response's related-entity members are marked ExplicitExpansion. In a ProjectTo
            // query they are left out of the generated select unless the caller names them, while
            // an in-memory Map still fills them.
            CreateMap<KnowledgeAssessment, KnowledgeAssessmentResponse2>()
                .ForMember(x => x.Category, opt =>
                {
                    // Category is filled by KnowledgeAssessmentCategoryResolver2 when mapped in
                    // memory, and it is also excluded from projections by default.
                    opt.ExplicitExpansion().MapFrom<KnowledgeAssessmentCategoryResolver2>();
                })
                .ForMember(x => x.Department, opt =>
                {
                    opt.ExplicitExpansion();
                })
                .ForMember(x => x.Location, opt =>
                {
                    opt.ExplicitExpansion();
                })
                .ForMember(x => x.Team, opt =>
                {
                    opt.ExplicitExpansion();
                })
                .ForMember(x => x.SubLocation, opt =>
                {
                    opt.ExplicitExpansion();
                })
                ;

            CreateMap<UserLearning, UserLearningResponse>();
            CreateMap<UserLearning, UserLearningEmailResponse>();




            // The source and response use different names for two members, so IsAnyAnswerCorrect
            // reads WasAnyAnswerCorrect and Type reads QuestionType. Any other member matches by
            // name.
            CreateMap<Question, QuestionResponse>()
                .ForMember(x => x.IsAnyAnswerCorrect,
                opt => opt.MapFrom(src => src.WasAnyAnswerCorrect))
                .ForMember(x => x.Type,
                    opt => opt.MapFrom(src => src.QuestionType));
            // Number on the response comes from the answer's Index.
            CreateMap<Answer, AnswerResponse>()
                .ForMember(x => x.Number, opt => opt.MapFrom(src => src.Index));



            // Module node of the menu tree. Children maps ChildModules through this same map, so
            // nesting recurses as deep as the module hierarchy goes. TotalContent counts
            // TrainingContentsToShow, not the child modules. For example, a module with 2 child
            // modules and 5 shown contents gets 2 Children and TotalContent 5.
            CreateMap<LearningModule, DockModuleModel>()
                .ForMember(x => x.Children, opt => opt.MapFrom(src => src.ChildModules))
                .ForMember(x => x.MenuHeadingType, opt => opt.MapFrom(src => "Module"))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Title))
                .ForMember(x => x.TotalContent, opt => opt.MapFrom(src => src.TrainingContentsToShow.Count()))
                .ForMember(x => x.IconToDisplay, opt => opt.MapFrom(src => src.VisualBoundariesOnItemsProgression.ToString()));

            // Training content node. Its Children come from ActivitiesToShow, and TotalContent is
            // the number of those activities. Name uses AliasName, and IconToDisplay is the text
            // form of DisplayAsAReferenceForItsType.
            CreateMap<TrainingContentModel, DockModuleModel>()
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.AliasName))
                .ForMember(x => x.MenuHeadingType, opt => opt.MapFrom(src => "Training"))
                .ForMember(x => x.Children, opt => opt.MapFrom(src => src.ActivitiesToShow))
                .ForMember(x => x.TotalContent, opt => opt.MapFrom(src => src.ActivitiesToShow.Count()))
                .ForMember(x => x.IconToDisplay, opt => opt.MapFrom(src => src.DisplayAsAReferenceForItsType.ToString()));

            // Registers the same module-to-menu-node rules as the map above, with identical
            // members.
            CreateMap<LearningModule, DockModuleModel>()
                .ForMember(x => x.Children, opt => opt.MapFrom(src => src.ChildModules))
                .ForMember(x => x.MenuHeadingType, opt => opt.MapFrom(src => "Module"))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Title))
                .ForMember(x => x.TotalContent, opt => opt.MapFrom(src => src.TrainingContentsToShow.Count()))
                .ForMember(x => x.IconToDisplay, opt => opt.MapFrom(src => src.VisualBoundariesOnItemsProgression.ToString()));

            // Activity node. Children are the activity's LearningActivityContents, each mapped by
            // the content map below, and TotalContent is their count. The icon text comes from
            // DisplayOnScreen.
            CreateMap<Activity, DockModuleModel>()
                .ForMember(x => x.Children, opt => opt.MapFrom(src => src.LearningActivityContents.ToList()))
                .ForMember(x => x.MenuHeadingType, opt => opt.MapFrom(src => "Activity"))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Name))
                .ForMember(x => x.TotalContent, opt => opt.MapFrom(src => src.LearningActivityContents.Count()))
                .ForMember(x => x.IconToDisplay, opt => opt.MapFrom(src => src.DisplayOnScreen.ToString()));




            // Content node, a leaf of the tree. Children is always an empty list and TotalContent
            // is always 0, so the menu shows nothing under a content. Name comes from
            // ContentHeader.
            CreateMap<LearningActivityContent, DockModuleModel>()
                .ForMember(x => x.Children, opt => opt.MapFrom(src => new List<string>()))
                .ForMember(x => x.MenuHeadingType, opt => opt.MapFrom(src => "Learning Activity Content"))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.ContentHeader))
                .ForMember(x => x.TotalContent, opt => opt.MapFrom(src => 0))
                .ForMember(x => x.IconToDisplay, opt => opt.MapFrom(src => src.DisplayOnScreen.ToString()));

            // Training index node, also a leaf with no children and a count of 0. Name is
            // IndexName and the icon is the text form of IconType.
            CreateMap<TrainingIndexModel, DockModuleModel>()
                .ForMember(x => x.Children, opt => opt.MapFrom(src => new List<string>()))
                .ForMember(x => x.MenuHeadingType, opt => opt.MapFrom(src => "Training Index"))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.IndexName))
                .ForMember(x => x.TotalContent, opt => opt.MapFrom(src => 0))
                .ForMember(x => x.IconToDisplay, opt => opt.MapFrom(src => src.IconType.ToString()));

            CreateMap<Training, TrainingResponse>();

            // In this display model, ActivitiesToShow keeps only each activity's ActivityId.
            CreateMap<TrainingContentModel, TrainingContentModelToDisplay>()
          .ForMember(d => d.ActivitiesToShow, opt =>
          {
              opt.MapFrom(x => x.ActivitiesToShow.Select(p => p.ActivityId));
          });

            // Attachments, DepartmentIds and SelectedSubLocationIds are ignored, so they keep
            // their default values after mapping and any caller that needs them sets them itself.
            // Categories comes from the generic CategoryResolver closed over this response type.
            CreateMap<Training, TrainingFullDetailResponse>()
                     .ForMember(d => d.Attachments, opt => opt.Ignore())
                     .ForMember(d => d.DepartmentIds, opt => opt.Ignore())
                    .ForMember(d => d.Categories, opt => opt.MapFrom<CategoryResolver<TrainingFullDetailResponse>>())
                    .ForMember(d => d.HasAttestation, opt => opt.MapFrom(src => src.HasAttestation))
                    .ForMember(d => d.AttestationText, opt => opt.MapFrom(src => src.AttestationText))
                    .ForMember(d => d.SelectedSubLocationIds, opt => opt.Ignore());

            // Follows the same rules as the full detail map for the list shape: the same members
            // are ignored and categories come from CategoryResolver for TrainingListResponse.
            CreateMap<Training, TrainingListResponse>()
                    .ForMember(d => d.Attachments, opt => opt.Ignore())
                    .ForMember(d => d.HasAttestation, opt => opt.MapFrom(src => src.HasAttestation))
                    .ForMember(d => d.AttestationText, opt => opt.MapFrom(src => src.AttestationText))
                    .ForMember(d => d.DepartmentIds, opt => opt.Ignore())
                    .ForMember(d => d.Categories, opt => opt.MapFrom<CategoryResolver<TrainingListResponse>>())
                    .ForMember(d => d.SelectedSubLocationIds, opt => opt.Ignore());


            // User becomes the creator's first and last name joined by one space.
            CreateMap<LearningPath, LearningPathListResponse>()
      .ForMember(d => d.User, opt =>
      {
          opt.MapFrom(x => $"{x.User.FirstName} {x.User.LastName}");
      }).ForMember(d => d.Users, opt =>
      {
          // Users, Teams, Departments and Locations each become a list of ids. When the source
          // collection is null or empty the result is null, not an empty list. For example, a path
          // with no team learnings gives Teams null.
          opt.MapFrom(src => src.UserLearnings != null && src.UserLearnings.Any()
        ? src.UserLearnings.Select(u => u.UserId).ToList()
        : null);
      }).ForMember(d => d.Teams, opt =>
      {
          opt.MapFrom(src => src.TeamLearnings != null && src.TeamLearnings.Any()
        ? src.TeamLearnings.Select(t => t.TeamId).ToList()
        : null);
      }).ForMember(d => d.Departments, opt =>
      {
          opt.MapFrom(src => src.DepartmentLearnings != null && src.DepartmentLearnings.Any()
        ? src.DepartmentLearnings.Select(d => d.DepartmentId).ToList()
        : null);
      }).ForMember(d => d.Locations, opt =>
      {
          opt.MapFrom(src => src.LocationLearnings != null && src.LocationLearnings.Any()
        ? src.LocationLearnings.Select(l => l.LocationId).ToList()
        : null);
      }).ForMember(d => d.Sequences, opt =>
      {
          // Sequences maps each LearningSequences item by the map registered for its element type.
          opt.MapFrom(src => src.LearningSequences);
      }).ForMember(d => d.Categories, opt =>
      {
          opt.MapFrom<LearningPathCategoryResolver<LearningPathListResponse>>();
      }).ForMember(d => d.AssessmentTitle, opt =>
      {
          // AssessmentTitle is the linked assessment's title, or the text "N/A" when no assessment
          // is attached.
          opt.MapFrom(src => src.Assessment != null ? src.Assessment.Title : "N/A");
      }).ForMember(d => d.Documents, opt =>
      {
          // Documents is ignored and left at its default.
          opt.Ignore();
      }).ForMember(d => d.DocumentDisplayType, opt =>
      {
          // The label summarises the flags on the trainings in the path's sequences. A training
          // counts only when the flag is exactly true. If some training has a certificate and some
          // (maybe another) has an attestation, the result is "Certificate | Attestation". Only
          // certificates gives "Certificate", only attestations gives "Attestation", and neither
          // gives "None".
          opt.MapFrom(src => src.LearningSequences.Any(ls => ls.Training.HasCertificate == true) && src.LearningSequences.Any(ls => ls.Training.HasAttestation == true)
            ? "Certificate | Attestation"
            : src.LearningSequences.Any(ls => ls.Training.HasCertificate == true)
                ? "Certificate"
                : src.LearningSequences.Any(ls => ls.Training.HasAttestation == true)
                    ? "Attestation"
                    : "None");

      });

            CreateMap<Department, DepartmentResponse>();

            // Unlike the learning path lists, DepartmentIds becomes an empty list when
            // DepartmentLocations is null or empty. SubLocations is filled by SubLocationResolver.
            // SubLocationIds is excluded from projections unless requested, and Teams maps each
            // team through the Team map.
            CreateMap<Location, LocationResponse>()
                .ForMember(x => x.DepartmentIds, opt => opt.MapFrom(src => src.DepartmentLocations != null && src.DepartmentLocations.Any()
                                ? src.DepartmentLocations.Select(x => x.DepartmentId).ToList()
                                : new List<Guid>()))
                .ForMember(x => x.SubLocations, opt => opt.MapFrom<SubLocationResolver>())
                .ForMember(x => x.SubLocationIds, opt => opt.ExplicitExpansion())
                .ForMember(x => x.Teams, opt => opt.MapFrom(src => src.Teams));


            // Each sublocation's Teams map element by element through the Team-to-TeamResponse
            // map.
            CreateMap<SubLocation, SubLocationResponse>()
                        .ForMember(x => x.Teams, opt => opt.MapFrom(src => src.Teams));

            CreateMap<Team, TeamResponse>();



            CreateMap<UserTrainingAttendance, UserTrainingAttendanceResponse>();

            CreateMap<UserTrainingFeedback, UserTrainingFeedbackResponse>();

            CreateMap<TemporaryFileDetails, FileDetailResponse>();

            // The two associated-training shapes differ in how categories are resolved,
            // AssociatedCategoryResolver for one and KnowledgeAssessmentAssociatedCategoryResolver
            // for the other. Everything else maps by name.
            CreateMap<Training, AssociatedTrainingResponse>()
                .ForMember(x => x.Categories, opt => opt.MapFrom<AssociatedCategoryResolver>());


            CreateMap<Training, KnowledgeAssessmentAssociatedTrainingResponse>()
                 .ForMember(x => x.Categories, opt => opt.MapFrom<KnowledgeAssessmentAssociatedCategoryResolver>());
            CreateMap<TrainingContentModel, AssociatedTrainingContentModel>();
            CreateMap<TrainingIndexModel, AssociatedTrainingIndexModel>();

            CreateMap<TrainingCertificateTemplate, GetAllCertificateResponse>();

            // AssociatedTrainings is ignored, so the certificate detail comes back without it
            // unless the caller fills it.
            CreateMap<TrainingCertificateTemplate, CertificateDetailResponse>()
                    .ForMember(x => x.AssociatedTrainings, opt => opt.Ignore());

            CreateMap<ReAssignedTraining, ReAssignedTrainingResponse>();

            // Category is supplied by AssessmentCategoryResolver closed over the notification
            // response type.
            CreateMap<Assessment, NotificationAssessmentResponse>()
                .ForMember(x => x.Category, opt => opt.MapFrom<AssessmentCategoryResolver<NotificationAssessmentResponse>>());

            CreateMap<TemporaryFileDetails, PreviousUploadFileResponse>();
            // DisplayText is the result of EnumExtensions.GetDescription for the FileTypeName
            // value, and the rest of the members match by name.
            CreateMap<FileType, FileTypeResponse>()
                .ForMember(x => x.DisplayText, opt => opt.MapFrom(src =>
                EnumExtensions.GetDescription(src.FileTypeName)));

            CreateMap<TemporaryFile, DeleteFileResponse>();

            CreateMap<User, RoleAndPermissions.FullResponse.UserDetailResponse>();

            // The non-generic CreateMap overload registers the same kind of name-matched map as
            // the generic form, here for nested response types.
            CreateMap(typeof(UserTrainingAttendance), typeof(RoleAndPermissions.FullResponse.UserTrainingAttendanceResponse));

            CreateMap(typeof(UserTrainingFeedback), typeof(RoleAndPermissions.FullResponse.UserTrainingFeedbackResponse));

            // The explicit MapFrom calls for TrainingCode, DisplayImage and PrimaryImage read the
            // same-named source members. Only Categories needs a resolver.
            CreateMap<Training, RoleAndPermissions.ListResponse.TrainingListFilterResponse>()
                    .ForMember(x => x.TrainingCode, opt => opt.MapFrom(src => src.TrainingCode))
                    .ForMember(x => x.DisplayImage, opt => opt.MapFrom(src => src.DisplayImage))
                    .ForMember(x => x.PrimaryImage, opt => opt.MapFrom(src => src.PrimaryImage))
                    .ForMember(x => x.Categories, opt => opt.MapFrom<CategoryResolver<RoleAndPermissions.ListResponse.TrainingListFilterResponse>>());

            CreateMap<Training, RoleAndPermissions.ThirdPartyTrainingResponses.TrainingDetailForTableIdInside>();

            // Categories is resolved by CategoryResolver for the listing response, and
            // HasAttestation is copied directly.
            CreateMap<Training, RoleAndPermissions.ThirdPartyTrainingResponses.TrainingDetailForListingResponse>()
                .ForMember(x => x.Categories, opt => opt.MapFrom<CategoryResolver<RoleAndPermissions.ThirdPartyTrainingResponses.TrainingDetailForListingResponse>>())
                .ForMember(x => x.HasAttestation, opt => opt.MapFrom(src => src.HasAttestation));;

            // Name joins first and last name with a space, treating a null part as empty, and then
            // trims. A user with only a first name gets that name with no trailing space, and a
            // user with neither name gets an empty string.
            CreateMap<User, RoleAndPermissions.ListResponse.UserListWithJobResponse>()
                .ForMember(x => x.Name,
                opt => opt.MapFrom(src => string.Format("{0} {1}", src.FirstName ?? "", src.LastName ?? "").Trim()))
                .ForMember(x => x.JobTitle,
                opt => opt.MapFrom(src => src.JobTitle));

            // RoleName joins the names of the user's roles with ", ", skipping links whose Role is
            // null, so roles named A and B give "A, B". It is null when UserRoles is null or
            // empty, and an empty string when every link lacks a Role. Email reads the Address of
            // the Email value.
            CreateMap<User, UserDetailResponse>()
                .ForMember(x => x.Id,
                opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.FirstName,
                opt => opt.MapFrom(src => src.FirstName))
                .ForMember(x => x.LastName,
                opt => opt.MapFrom(src => src.LastName))
                .ForMember(x => x.RoleName,
                opt => opt.MapFrom(src => src.UserRoles != null && src.UserRoles.Any()
                                ? string.Join(", ", src.UserRoles.Where(ur => ur.Role != null).Select(ur => ur.Role.Name))
                                : null))
                .ForMember(x => x.Permissions,
                opt => opt.Ignore())
                .ForMember(x => x.Email,
                opt => opt.MapFrom(src => src.Email.Address))
                .ForMember(x => x.Is2FaEnabled,
                opt => opt.MapFrom(src => src.Is2FaEnabled))
                .ForMember(x => x.Roles,
                opt => opt.Ignore())
                .ForMember(x => x.AssociatedRoles,
                opt => opt.Ignore());

            // Name here follows the same null-safe join-and-trim rule as the user list with job
            // map.
            CreateMap<User, UserListSimpleResponse>()
                .ForMember(x => x.Id,
                opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.Name,
                opt => opt.MapFrom(src => string.Format("{0} {1}", src.FirstName ?? "", src.LastName ?? "").Trim()))
                .ForMember(x => x.JobTitle,
                opt => opt.MapFrom(src => src.JobTitle))
                .ForMember(x => x.Is2FaEnabled,
                opt => opt.MapFrom(src => src.Is2FaEnabled));

            // Flattens the join entity by reading every member from its Permission. Both a
            // role-permission link and a bare Permission then produce the same
            // PermissionGroupResponse shape.
            CreateMap<PermissionRolePermission, PermissionGroupResponse>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Permission.Id))
                    .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Permission.Name))
                    .ForMember(dest => dest.DisplayName, opt => opt.MapFrom(src => src.Permission.DisplayName))
                    .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Permission.Description))
                    .ForMember(dest => dest.Group, opt => opt.MapFrom(src => src.Permission.Group));

            CreateMap<Permission, PermissionGroupResponse>()
                    .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.Id))
                    .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name))
                    .ForMember(dest => dest.DisplayName, opt => opt.MapFrom(src => src.DisplayName))
                    .ForMember(dest => dest.Description, opt => opt.MapFrom(src => src.Description))
                    .ForMember(dest => dest.Group, opt => opt.MapFrom(src => src.Group));

            CreateMap<Permission, PermissionResponse>();

            CreateMap<Role, RoleResponse>();

            CreateMap(typeof(Training), typeof(DashboardRecentTrainingsListReponse));

            CreateMap(typeof(Training), typeof(TrainingsPerMonthListReponse));


            // This response has its own category shape built inline. Each entry takes CategoryId
            // and the category's name, and the name is null when Category is not loaded. The list
            // itself is null when there are no CategoryTrainings.
            CreateMap<Training, Shared.Responses.TrainingDetailForListingResponse>()
        .ForMember(x => x.Categories, opt => opt.MapFrom(src => src.CategoryTrainings != null && src.CategoryTrainings.Any()
                        ? src.CategoryTrainings.Select(c => new Shared.Responses.CategoryResponse
                        {
                            Id = c.CategoryId,
                            Name = c.Category?.Name
                        }).ToList()
                        : null));

            // NumberOfTrainings is the count of ComplianceCategoryTrainings on the category.
            CreateMap<ComplianceCategory, CategoryResponse>()
                .ForMember(x => x.NumberOfTrainings, opt => opt.MapFrom(src => src.ComplianceCategoryTrainings.Count()));


            // Title and AssignedAt are ignored. AttendanceStatus parses the stored string with
            // Enum.Parse, which is case-sensitive and accepts either a member name or a numeric
            // string. Text that matches no member, or an empty string, throws ArgumentException,
            // and null throws ArgumentNullException, so mapping fails instead of returning a
            // default.
            CreateMap<ReAssignedTraining, TrainingAssigmentMetricsReponse>()
                        .ForMember(x => x.Title, opt => opt.Ignore())
                        .ForMember(x => x.AssignedAt, opt => opt.Ignore())
                        .ForMember(x => x.AttendanceStatus, opt => opt.MapFrom(src =>
                        (TrainingAttendanceStatus)Enum.Parse(typeof(TrainingAttendanceStatus), src.AttendanceStatus)));


            CreateMap<NotificationMessage, NotificationMessageResponse>();

            CreateMap<ExportJob, ExportJobResponse>();

            // Status is "Published" whenever PublishedAt has a value and "UnPublished" otherwise.
            // Both AssessmentVersion and CreationVersion read Version, and AssessmentCreationType
            // becomes its enum name.
            CreateMap<Assessment, KnowledgeAssessmentListResponse>()
    .ForMember(r => r.Name, opt => opt.MapFrom(a => a.Title))
    .ForMember(x => x.Status, opt => opt.MapFrom(src => src.PublishedAt != null ? "Published" : "UnPublished"))
    .ForMember(x => x.AssessmentVersion, opt => opt.MapFrom(src => src.Version))
    .ForMember(x => x.AssessmentCreationType, opt => opt.MapFrom(src => src.AssessmentCreationType.ToString()))
    .ForMember(x => x.CreationVersion, opt => opt.MapFrom(src => src.Version))
                        .ForMember(r => r.Locations, opt => opt.MapFrom(src => src.Locations.Select(
    x => new KnowledgeAssessmentLocationModel
    {
        LocationId = x.LocationId,
        SubLocations = (x.SubLocationIds != null && x.SubLocationIds.Any())
                       ? x.SubLocationIds.ToList()
                       : new List<(Guid LocationId, Guid SubLocationId, Guid[]? TeamIds, bool IsAllTeams)>
                       {
                           (x.LocationId, Guid.Empty, null, false) // This will prevent null reference issue
                       }
    })))
.ForMember(r => r.Departments, opt => opt.MapFrom(src => src.Departments.Select(x => x.DepartmentId)))
.ForMember(r => r.Teams, opt => opt.MapFrom(src => src.Teams.Select(x => x.TeamId)))
.ForMember(x => x.Categories,
 opt => opt.MapFrom<KnowledgeAssessmentCategoryResolver>());

            // Fills the same list response from the third-party assessment type under different
            // source names. QuestionsInBank, NoOfQuestionsInAssessment and TargetPercent feed the
            // question counts and score percentage. Locations and Departments are taken from the
            // id values of TPTAssessmentLocations and TPTAssessmentDepartments.
            CreateMap<TPTKnowledgeAssessment, KnowledgeAssessmentListResponse>()
   .ForMember(r => r.Name, opt => opt.MapFrom(a => a.Name))
    .ForMember(r => r.NumberOfQuestionsInBank, opt => opt.MapFrom(a => a.QuestionsInBank))
    .ForMember(r => r.NumberOfQuestionsInAssessment, opt => opt.MapFrom(a => a.NoOfQuestionsInAssessment))
    .ForMember(r => r.CorrectScorePercentage, opt => opt.MapFrom(a => a.TargetPercent))
    .ForMember(r => r.Locations, opt => opt.MapFrom(a => a.TPTAssessmentLocations.Select(x => x.LocationId)))
    .ForMember(r => r.Departments, opt => opt.MapFrom(a => a.TPTAssessmentDepartments.Select(x=>x.DepartmentId)))

    ;


            CreateMap<AuditLog, AuditLogResponse>();

        }
    }
}
