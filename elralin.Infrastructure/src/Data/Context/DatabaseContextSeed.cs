/*
 * Seeds the database from JSON files in a Seeds folder next to the executing assembly.
 * EnsureSeedDataAsync turns off change detection and query tracking, then stages
 * ComplianceAssessmentTemplate rows only if that table is empty. It saves them in one call and
 * turns both settings back on. The helper only stages rows, so the caller must save.
 */
using Ardalis.GuardClauses;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Extensions;

namespace elralin.Infrastructure.Data.Context;

public static class DatabaseContextSeed
{
    private const string SeedFolderName = "Seeds";

    /// <summary>
    /// Seed files are found from the assembly's directory, not the working directory.
    /// </summary>
    private static readonly string RootFolderPath =
        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

    private static readonly string FolderPath =
        Path.Combine(RootFolderPath, SeedFolderName);

    #region Public Methods

    public static async Task EnsureSeedDataAsync(this DatabaseContext context)
    {
        Guard.Against.Null(context);

        //any possible optimization you can do to improve the speed of SaveChanges
        context.ChangeTracker.AutoDetectChangesEnabled = false;
        context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

        await AddEntitiesIfNotExistsAsync<ComplianceAssessmentTemplate>(context, "ComplianceAssessmentTemplates.json");

        // With automatic detection off, rows staged by AddRange are still marked Added and are
        // saved here in one batch.
        await context.SaveChangesAsync();

        // There is no try/finally, so if an earlier step throws, both settings stay changed on
        // this context.
        context.ChangeTracker.AutoDetectChangesEnabled = true;
        context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.TrackAll;
    }

    #endregion

    #region Add Seed Data

    private static async Task AddEntitiesIfNotExistsAsync<TEntity>(
        DatabaseContext context,
        string fileName) where TEntity : class
    {
        // One existing row skips the whole file, so rows are never merged into a table that
        // already has data.
        if (!await context.Set<TEntity>().AsNoTracking().AnyAsync())
        {
            string filePath = Path.Combine(FolderPath, fileName);

            // The file is read only when the table is empty, so it is not needed once data exists.
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"The seed file '{filePath}' was not found.", fileName);

            string json = await File.ReadAllTextAsync(filePath, System.Text.Encoding.UTF8);
            var entities = json.FromJson<IEnumerable<TEntity>>();

            // A null or empty result stages nothing, so the next run tries this file again.
            if (entities is not null && entities.Any()) 
            {
                context.AddRange(entities);
            }
        }
    }

    private static async Task AddComplianceOfficerRoles(DatabaseContext context)
    {
        List<Role> roles = new List<Role>()
        {
            new Role{Name = "Security Officer"},
            new Role{Name = "Privacy Officer"},
            new Role{Name = "Compliance Officer"}
        };

        var roleNames = roles.Select(r => r.Name.Trim().ToLower()).ToList();

        bool rolesExist = (await context.Roles
            .Where(r => roleNames.Contains(r.Name.Trim().ToLower()))
            .Select(r => r.Name.ToLower().Trim())
            .ToListAsync()).Any();

        if (!rolesExist)
        {
            await context.Roles.AddRangeAsync(roles);
            await context.SaveChangesAsync();
        }

        await Task.CompletedTask;
    }

    #endregion
}
