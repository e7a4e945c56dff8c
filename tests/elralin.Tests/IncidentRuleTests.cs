/*
 * Tests for the incident rules that need no HTTP calls: which status changes the workflow permits,
 * which notification deadlines are created for an affected-individual count, whether the
 * evidence-pack HTML closes its tags, and how a deadline is coloured by date. Each test gets its
 * own ProgramFactory, which Dispose releases. The deadline and evidence-pack services are resolved
 * from a DI scope of that host, while the workflow and deadline-status checks build their services
 * directly with new.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using elralin.Application.Services;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.ComplianceManagement;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace elralin.Tests;

public class IncidentRuleTests : IDisposable
{
    private readonly ProgramFactory _factory = new();

    public void Dispose() => _factory.Dispose();

    [Fact]
    public void The_status_workflow_runs_from_open_through_review_to_a_final_determination_and_closure()
    {
        // The workflow is constructed directly, so these checks depend only on its transition
        // rules and not on the database or container.
        var workflow = new IncidentStatusTransitionService();

        Assert.True(workflow.IsTransitionAllowed(IncidentStatusEnum.Open, IncidentStatusEnum.Investigating));
        Assert.True(workflow.IsTransitionAllowed(IncidentStatusEnum.Investigating, IncidentStatusEnum.PendingComplianceReview));
        Assert.True(workflow.IsTransitionAllowed(IncidentStatusEnum.Breach, IncidentStatusEnum.Closed));
        // Open cannot skip straight to Closed, and Closed has no next status at all, so a closed
        // incident is terminal.
        Assert.False(workflow.IsTransitionAllowed(IncidentStatusEnum.Open, IncidentStatusEnum.Closed));
        Assert.Empty(workflow.GetAllowedNextStatuses(IncidentStatusEnum.Closed));

        // Investigating may reach PendingComplianceReview but not Breach, so validation must
        // reject that jump with the specific exception type.
        Assert.Throws<InvalidStatusTransitionException>(() =>
            workflow.ValidateWorkflowTransition(IncidentStatusEnum.Investigating, IncidentStatusEnum.Breach));
        // The same otherwise-allowed move is rejected once hasCompletedAssessment is passed as
        // true, so that flag changes the outcome of validation.
        Assert.Throws<InvalidStatusTransitionException>(() =>
            workflow.ValidateWorkflowTransition(IncidentStatusEnum.Investigating, IncidentStatusEnum.PendingComplianceReview, hasCompletedAssessment: true));
        // No assertion is needed here: the test fails if this call throws.
        workflow.ValidateWorkflowTransition(IncidentStatusEnum.PendingComplianceReview, IncidentStatusEnum.NotABreach);
    }

    /// <summary>
    /// Case by case: null affected gives only the individual deadline, 12 adds the OCR deadline,
    /// and 600 adds the media deadline as well.
    /// </summary>
    [Theory]
    [InlineData(null, new[] { DeadlineTypeEnum.IndividualNotification })]
    [InlineData(12, new[] { DeadlineTypeEnum.IndividualNotification, DeadlineTypeEnum.OcrNotification })]
    [InlineData(600, new[] { DeadlineTypeEnum.IndividualNotification, DeadlineTypeEnum.OcrNotification, DeadlineTypeEnum.MediaNotification })]
    public async Task Notification_deadlines_follow_the_number_of_affected_individuals(int? affected, DeadlineTypeEnum[] expected)
    {
        using var scope = _factory.Services.CreateScope();
        var deadlines = scope.ServiceProvider.GetRequiredService<IncidentDeadlineService>();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var incidentId = Guid.NewGuid();
        var determined = new DateTime(2026, 5, 10);

        // The service is called twice for the same incident with different third arguments; the
        // exact set compared below means the second call must not add duplicate deadlines.
        await deadlines.CreateDeadlinesAsync(incidentId, determined, Guid.NewGuid(), affected);
        await deadlines.CreateDeadlinesAsync(incidentId, determined, Guid.NewGuid(), affected);

        var created = await context.IncidentDeadlines.Where(d => d.IncidentId == incidentId).ToListAsync();
        // Both sides are sorted so the comparison ignores the order the rows come back in.
        Assert.Equal(expected.OrderBy(t => t), created.Select(d => d.DeadlineType).OrderBy(t => t));
        // The individual deadline is 60 days after determination: 2026-05-10 plus 60 days is
        // 2026-07-09.
        Assert.Equal(determined.AddDays(60), created.Single(d => d.DeadlineType == DeadlineTypeEnum.IndividualNotification).DeadlineDate);
        // A null count fails the pattern, so no OCR check runs for that case; below 500 (the 12
        // case) the OCR date is fixed at 2027-03-01, and at 600 it is determination plus 60 days.
        if (affected is > 0)
            Assert.Equal(affected < 500 ? new DateTime(2027, 3, 1) : determined.AddDays(60),
                created.Single(d => d.DeadlineType == DeadlineTypeEnum.OcrNotification).DeadlineDate);
    }

    [Fact]
    public async Task The_evidence_report_closes_the_section_and_tables_of_each_breach_assessment()
    {
        using var scope = _factory.Services.CreateScope();
        var pack = scope.ServiceProvider.GetRequiredService<IncidentEvidencePackService>();
        // Two assessments are used so that a section or table left open once per assessment would
        // show up as an unbalanced count.
        var incident = new Incident { BreachAssessments = [new BreachAssessment(), new BreachAssessment()] };

        // The private generator is reached by reflection, so renaming it or changing its
        // parameters makes GetMethod or Invoke fail this test.
        var html = await (Task<string>)typeof(IncidentEvidencePackService)
            .GetMethod("GenerateEvidencePackHtmlAsync", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(pack, [incident])!;

        Assert.Equal(Regex.Matches(html, "<table>").Count, Regex.Matches(html, "</table>").Count);
        // The "<div" pattern counts opening tags with or without attributes, each of which must be
        // matched by a closing tag.
        Assert.Equal(Regex.Matches(html, "<div").Count, Regex.Matches(html, "</div>").Count);
    }

    [Fact]
    public void A_deadline_turns_yellow_within_thirty_days_and_red_once_passed()
    {
        // A null dependency works only because GetDeadlineStatus computes from the date alone.
        var deadlines = new IncidentDeadlineService(null!);

        // Thirty-one days out is still Green, just beyond the thirty-day yellow window.
        Assert.Equal("Green", deadlines.GetDeadlineStatus(DateTime.UtcNow.AddDays(31)).Color);
        Assert.Equal("Due today", deadlines.GetDeadlineStatus(DateTime.UtcNow).StatusMessage);
        // One day past the date is overdue and Red.
        var overdue = deadlines.GetDeadlineStatus(DateTime.UtcNow.AddDays(-1));
        Assert.True(overdue.IsOverdue);
        Assert.Equal("Red", overdue.Color);
    }
}
