/*
 * Checks that an organisation's admin can use, and see, only its own users, departments,
 * locations, roles, permissions, chart, logs, dashboard figures, lookups and categories. Each test
 * signs up one admin, and usually a second one that stands for another organisation, seeds rows
 * through DatabaseContext in a new scope, and then acts either over HTTP with the bearer token or
 * through IUserService run as the token's user. Assertions cover status codes, the response "data"
 * and the stored rows. AdminAsync returns the token and the database id; AdminRoleIdAsync and
 * PermissionIdAsync read the ids that sign-up created for an admin.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ValueObjects;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;
using ServiceProvider = elralin.Domain.Entities.ServiceProviderAggregate.ServiceProvider;

namespace elralin.Tests;

public class OrganizationTests : IDisposable
{
    /// <summary>
    /// A new factory per test instance keeps the data of one test out of another; Dispose releases
    /// it.
    /// </summary>
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public OrganizationTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, object? body = null)
    {
        // Content stays null when there is no body, so GET and DELETE carry no JSON.
        var request = new HttpRequestMessage(method, path) { Content = body is null ? null : JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return _accounts.Client.SendAsync(request);
    }

    private async Task<JToken> GetDataAsync(string path, string bearer)
    {
        var response = await SendAsync(HttpMethod.Get, path, bearer);
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        // Asserts success with the whole body as the failure message, then returns only the "data"
        // part.
        Assert.True(response.IsSuccessStatusCode, body.ToString());
        return body["data"]!;
    }

    private async Task<(string Token, Guid UserId)> AdminAsync(string email)
    {
        var token = (string)(await _accounts.SignUpAsync(email))["accessToken"]!;
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // The user is matched through the Email value object's Address, because the sign-up
        // response holds only the token.
        var user = await context.Users.SingleAsync(u => u.Email.Address == email);
        return (token, user.Id);
    }

    private async Task<Guid> AdminRoleIdAsync(Guid userId)
    {
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // SingleAsync asserts that a freshly signed-up admin holds exactly one role.
        return await context.UserRoles.Where(ur => ur.UserId == userId).Select(ur => ur.RoleId).SingleAsync();
    }

    private async Task<Guid> PermissionIdAsync(Guid parentId, string name)
    {
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // Permission rows belong to one admin, so the same name exists once for each organisation.
        return await context.Permissions.Where(p => p.UserId == parentId && p.Name == name).Select(p => p.Id).SingleAsync();
    }

    private async Task SeedAsync(Action<DatabaseContext> seed)
    {
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // The delegate only adds entities; saving happens here once, after it returns.
        seed(context);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// An active member under the given admin, without going through sign-up.
    /// </summary>
    private static User Member(Guid parentId, string email) =>
        new() { FirstName = "Bob", LastName = "Stone", Email = new Email(email), ParentId = parentId, Status = UserStatus.Active };

    /// <summary>
    /// Runs the user service as the user the access token names; the user management job has no routes.
    /// </summary>
    private Task<T> AsUserAsync<T>(string token, Func<IUserService, Task<T>> work) =>
        _accounts.AsUserAsync(token, services => work(services.GetRequiredService<IUserService>()));

    [Fact]
    public async Task An_admin_gives_its_users_its_own_departments_locations_and_roles_only()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var (_, otherId) = await AdminAsync("eve@other.test");
        var (roleId, foreignRoleId) = (await AdminRoleIdAsync(adminId), await AdminRoleIdAsync(otherId));
        var member = Member(adminId, "bob@clinic.test");
        var department = new Department { Name = "Records", UserId = adminId, CreatedAt = DateTime.UtcNow };
        var foreignDepartment = new Department { Name = "Records", UserId = otherId, CreatedAt = DateTime.UtcNow };
        // A location of the other admin; its OrganizationId is random since only ownership matters
        // here.
        var foreignLocation = new Location { Name = "South clinic", UserId = otherId, OrganizationId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow };
        await SeedAsync(context => context.AddRange(member, department, foreignDepartment, foreignLocation));
        // Builds the update request with the admin's own role, so that only the department or the
        // locations make it foreign.
        UpdateUserRequest Update(Guid departmentId, params Guid[] locationIds) => new()
        {
            FirstName = "Bob", Email = "bob@clinic.test", RoleId = roleId.ToString(),
            Departments = [new() { DepartmentId = departmentId.ToString() }],
            Locations = locationIds.Select(id => new UpdateUserLocationRequest { LocationId = id.ToString() }).ToList()
        };

        // A foreign department and a foreign location each give BadRequest; a foreign role gives
        // Conflict.
        var refused = await AsUserAsync(token, async users => new IApiResult[]
        {
            await users.UpdateUserAsync(member.Id, Update(foreignDepartment.Id)),
            await users.UpdateUserAsync(member.Id, Update(department.Id, foreignLocation.Id)),
            await users.UpdateUserRole(new UpdateUserRoleRequest { UserIdList = [member.Id], RoleId = foreignRoleId })
        });
        Assert.Equal([ResultStatus.BadRequest, ResultStatus.BadRequest, ResultStatus.Conflict], refused.Select(result => result.Status));
        // With its own department only, the same update succeeds.
        Assert.Equal(ResultStatus.Ok, (await AsUserAsync(token, users => users.UpdateUserAsync(member.Id, Update(department.Id)))).Status);

        // An assessment with an 80% pass mark, three attempts, a retake delay of "2" and one
        // question worth 10 points, reached through the training.
        var quiz = new elralin.Domain.Entities.AssessmentAggregate.Assessment { Title = "Quiz", Description = "Checks", Version = "v1.0", UserId = adminId,
            AssessmentSetting = new() { PassingPercentage = 80, MaxAttemptCount = 3, RetakeDelay = "2" }, AssessmentQuestions = [new() { Title = "Is PHI protected?", Score = 10 }] };
        var team = new elralin.Domain.Entities.TeamAggregate.Team { Name = "Ward A", UserId = adminId, CreatedAt = DateTime.UtcNow };
        var training = new Training { Title = "Hand hygiene", Category = TrainingCategoryEnum.Company, UserId = adminId, Assessment = quiz };
        // Only the team and its link are added; the training and the quiz come in through the
        // link's navigation properties.
        await SeedAsync(context => context.AddRange(team, new TeamTraining { Team = team, Training = training }));
        await AsUserAsync(token, users => users.CreateUserAsync(new CreateUserRequest { FirstName = "Cid", Email = "cid@clinic.test", RoleId = roleId.ToString(), Teams = [new() { TeamId = team.Id.ToString() }] }));

        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        // The member keeps only its own department, no location and its own role, so the refused
        // calls left nothing behind.
        Assert.Equal([department.Id], await context.UserDepartments.Where(ud => ud.UserId == member.Id).Select(ud => ud.DepartmentId).ToListAsync());
        Assert.Empty(await context.UserLocations.Where(ul => ul.UserId == member.Id).ToListAsync());
        Assert.Equal([roleId], await context.UserRoles.Where(ur => ur.UserId == member.Id).Select(ur => ur.RoleId).ToListAsync());
        var assigned = await context.AssignedTrainings.SingleAsync(a => a.TrainingId == training.Id && a.AssignedTo.Email.Address == "cid@clinic.test");
        // Joining the team assigned the training to the new user, with the assessment's settings
        // copied and a total score of 10, the score of its one question.
        Assert.Equal((80.0, 3, "2", 10), (assigned.PassingPercentage, assigned.MaxAttemptCount, assigned.RetakeDelay, assigned.TotalScore));
    }

    [Fact]
    public async Task An_admin_sets_the_ceo_and_builds_the_organization_chart()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var member = Member(adminId, "bob@clinic.test");
        await SeedAsync(context => context.Users.Add(member));

        // The CEO is set before the hierarchy that hangs under it.
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "/api/organization-chart/ceo", token, new { ceoUserId = adminId })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "/api/organization-chart/hierarchy", token, new { managerId = adminId, reportingUserIds = new[] { member.Id } })).StatusCode);

        var chart = await GetDataAsync("/api/organization-chart", token);
        Assert.Equal(adminId, (Guid)chart["ceo"]!["id"]!);
        // The admin and the one reporting member are counted.
        Assert.Equal(2, (int)chart["totalUsersInHierarchy"]!);
        Assert.Equal("bob@clinic.test", (string)chart["relationships"]![0]!["reportingUser"]!["email"]!);
        Assert.Equal(member.Id, (Guid)chart["hierarchyTree"]!["directReports"]![0]!["user"]!["id"]!);
    }

    [Fact]
    public async Task Another_organisation_can_neither_use_nor_see_the_chart_and_its_users()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var (otherToken, _) = await AdminAsync("eve@other.test");
        await SendAsync(HttpMethod.Post, "/api/organization-chart/ceo", token, new { ceoUserId = adminId });

        // The other admin cannot name the first admin as its CEO; the call answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Post, "/api/organization-chart/ceo", otherToken, new { ceoUserId = adminId })).StatusCode);
        // The other organisation has no chart, so its id comes back null.
        Assert.Equal(JTokenType.Null, (await GetDataAsync("/api/organization-chart", otherToken))["id"]!.Type);
        // The first admin is not offered to the other organisation as a CEO candidate.
        Assert.DoesNotContain(adminId, (await GetDataAsync("/api/organization-chart/users/for-ceo", otherToken))["users"]!.Select(u => (Guid)u["id"]!));
    }

    [Fact]
    public async Task An_admin_reads_and_changes_its_role_permissions_and_is_then_refused_what_it_gave_up()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var roleId = await AdminRoleIdAsync(adminId);

        var sections = await GetDataAsync($"/api/Permissions/{roleId}?type=AdminPermission", token);
        // The admin tree is nested: section, then menu, then sub-permission.
        var people = sections.Single(s => (string)s["title"]! == "Global Menu")["permissions"]!
            .Single(p => (string)p["title"]! == "People Management")["subPermissions"]!
            .Single(p => (string)p["title"]! == "Role & Permissions");
        Assert.True((bool)people["view"]!["isPermitted"]!);
        var userTree = await GetDataAsync($"/api/Permissions/{roleId}?type=UserPermission", token);
        // The user tree is a flat list with the same view and isPermitted shape.
        Assert.True((bool)userTree.Single(p => (string)p["title"]! == "Report Incident")["view"]!["isPermitted"]!);

        // Keeps only the update permission of Role & Permissions, giving up everything else,
        // including its view.
        var keep = new[] { new { permissionId = (string)people["update"]!["id"]! } };
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Put, "/api/Permissions", token, new { roleId, permissions = keep })).StatusCode);

        // Reading the permissions now needs the view permission that was given up, so it answers
        // Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Get, $"/api/Permissions/{roleId}?type=AdminPermission", token)).StatusCode);
        // Saving still works because the update permission was kept.
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Put, "/api/Permissions", token, new { roleId, permissions = keep })).StatusCode);
    }

    [Fact]
    public async Task Permissions_of_another_organisation_can_be_neither_read_as_granted_nor_changed()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var (otherToken, otherId) = await AdminAsync("eve@other.test");
        var roleId = await AdminRoleIdAsync(adminId);
        // A permission row that belongs to the other admin.
        var foreignPermission = await PermissionIdAsync(otherId, "people.users.view");

        // The other admin cannot change the first admin's role: NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Put, "/api/Permissions", otherToken, new { roleId, permissions = new[] { new { permissionId = foreignPermission } } })).StatusCode);
        // The role's own admin cannot grant a foreign permission, and cannot save an empty list.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Put, "/api/Permissions", token, new { roleId, permissions = new[] { new { permissionId = foreignPermission } } })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Put, "/api/Permissions", token, new { roleId, permissions = Array.Empty<object>() })).StatusCode);

        // The JSONPath "$..isPermitted" gathers every flag in the tree; read by the other admin,
        // the foreign role must show nothing granted.
        var granted = (await GetDataAsync($"/api/Permissions/{roleId}?type=AdminPermission", otherToken)).SelectTokens("$..isPermitted").Select(t => (bool)t);
        Assert.DoesNotContain(true, granted);
    }

    [Fact]
    public async Task The_security_audit_log_shows_an_organisations_own_logins_only()
    {
        var (token, _) = await AdminAsync("ada@clinic.test");
        await AdminAsync("eve@other.test");

        // The log is grouped by day, so the entries of every day are flattened into one list.
        var entries = (await GetDataAsync("/api/SecurityAuditLogs", token)).SelectMany(day => day["entries"]!).ToList();

        // Only the first admin's own sign-up login appears, not the other organisation's.
        var entry = Assert.Single(entries);
        Assert.Equal("Successful login", (string)entry["description"]!);
        Assert.Equal("Ada Lovelace", (string)entry["actorUserName"]!);
    }

    [Fact]
    public async Task The_notification_log_lists_one_row_per_delivery_of_the_organisations_users_only()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var (_, otherId) = await AdminAsync("eve@other.test");
        // Each notification carries one delivered email delivery, so each should give one row.
        SystemNotification Notification(Guid userId, string title) => new()
        {
            UserId = userId, Title = title, Description = title, TriggeringEvent = "Test", GeneratedAt = DateTime.UtcNow,
            Deliveries = [new() { DeliveryChannel = DeliveryChannelEnum.Email, DeliveryStatus = DeliveryStatusEnum.Delivered }]
        };
        await SeedAsync(context => context.SystemNotifications.AddRange(Notification(adminId, "Ours"), Notification(otherId, "Theirs")));

        var rows = await GetDataAsync("/api/admin/NotificationLog", token);

        // The other organisation's notification is left out.
        var row = Assert.Single(rows);
        Assert.Equal("Ours", (string)row["title"]!);
        Assert.Equal("Email", (string)row["deliveryChannel"]!);
    }

    [Fact]
    public async Task The_dashboard_counts_the_organisations_assigned_trainings_only()
    {
        var (token, adminId) = await AdminAsync("ada@clinic.test");
        var (otherToken, _) = await AdminAsync("eve@other.test");
        var training = new Training { Title = "Hand hygiene", Category = TrainingCategoryEnum.Company, UserId = adminId };
        // All providers belong to the admin. Two are high-risk business associates: one gets a
        // risk assessment and the other is deleted. A third is low risk and not an associate.
        ServiceProvider Provider(ServiceProviderRiskLevelEnum risk, bool associate) =>
            new() { Name = "Vendor", Email = "it@vendor.test", FirstName = "Vera", RiskLevel = risk, IsBusinessAssociate = associate, UserId = adminId };
        var (assessed, removed) = (Provider(ServiceProviderRiskLevelEnum.High, true), Provider(ServiceProviderRiskLevelEnum.High, true));
        await SeedAsync(context =>
        {
            context.Trainings.Add(training);
            context.AssignedTrainings.Add(new AssignedTraining { TrainingId = training.Id, AssignedToId = adminId, AssignedById = adminId, ProgressStatus = TrainingProgressStatus.Pending });
            context.ServiceProviders.AddRange(assessed, removed, Provider(ServiceProviderRiskLevelEnum.Low, false));
        });
        // Assigns the vendor risk assessment to one provider, and then deletes the other high-risk
        // one.
        Assert.True((await SendAsync(HttpMethod.Post, "/api/service-provider/assign-risk-assessment", token, new { serviceProviderId = assessed.Id, recipientEmail = "it@vendor.test" })).IsSuccessStatusCode);
        Assert.True((await SendAsync(HttpMethod.Delete, $"/api/service-provider/{removed.Id}", token)).IsSuccessStatusCode);

        var figures = await GetDataAsync("/api/Dashboard", token);
        // One pending company training, assigned to one user, gives 1 in each of the three
        // training figures.
        Assert.Equal(1, (int)figures["assignedCompanyTrainings"]!);
        Assert.Equal(1, (int)figures["pendingCompanyTrainings"]!);
        Assert.Equal(1, (int)figures["usersWithPendingCompanyTrainings"]!);
        // After the delete, one high-risk provider and one missing BAA are expected.
        Assert.Equal([1, 1], new[] { "serviceProvidersWithHighRisk", "missingBAAs" }.Select(f => (int)figures[f]!));
        // One vendor assessment is expected as assigned and one as missing.
        Assert.Equal([1, 1], new[] { "assignedVendorAssessments", "missingVendorAssessments" }.Select(f => (int)figures[f]!));
        // The other organisation sees none of the first one's trainings.
        Assert.Equal(0, (int)(await GetDataAsync("/api/Dashboard", otherToken))["assignedCompanyTrainings"]!);
    }

    [Fact]
    public async Task The_users_and_compliance_lookups_list_the_organisations_own_only()
    {
        var (token, userId) = await AdminAsync("lookup-admin@clinic.test");
        await AdminAsync("other-admin@clinic.test");

        var users = await GetDataAsync("/api/Lookups/users", token);
        // The users lookup holds only the admin itself, not the other admin.
        Assert.Equal([userId.ToString()], users.Select(user => (string)user["id"]!));

        var roles = await GetDataAsync("/api/Lookups/get-compliance-roles", token);
        // The three compliance roles are expected in this order.
        Assert.Equal(["Compliance Officer", "Privacy Officer", "Security Officer"], roles.Select(role => (string)role["name"]!));
        var member = Member(userId, "bob@clinic.test");
        await SeedAsync(context => context.Users.Add(member));
        // The member is made a compliance officer with the first role listed.
        Assert.True((await SendAsync(HttpMethod.Post, "/api/Incidents/add-compliance-officer", token, new { userIdList = new[] { member.Id }, roleId = (Guid)roles[0]!["id"]! })).IsSuccessStatusCode);
        // Only that member is listed, by first and last name.
        Assert.Equal("Bob Stone", (string)(await GetDataAsync("/api/Lookups/get-compliance-users", token)).Single()["name"]!);
    }

    [Fact]
    public async Task An_admin_creates_and_lists_its_categories_whose_titles_are_unique_within_the_organisation()
    {
        var (token, _) = await AdminAsync("ada@clinic.test");
        var (otherToken, _) = await AdminAsync("eve@other.test");

        Assert.True((await SendAsync(HttpMethod.Post, "/api/Categories", token, new { title = "Onboarding" })).IsSuccessStatusCode);
        // A repeated title within one organisation is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, "/api/Categories", token, new { title = "Onboarding" })).StatusCode);
        // Another organisation may use the same title.
        Assert.True((await SendAsync(HttpMethod.Post, "/api/Categories", otherToken, new { title = "Onboarding" })).IsSuccessStatusCode);

        var items = (await GetDataAsync("/api/Categories?pageNumber=1&pageSize=10", token))["items"]!;
        // The listing shows only the organisation's own single category.
        Assert.Equal("Onboarding", (string)Assert.Single(items)["title"]!);
    }
}
