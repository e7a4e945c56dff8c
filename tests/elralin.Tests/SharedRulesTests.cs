/*
 * Checks shared rules without starting the program. Permission names map to numeric indexes, where
 * some scopes share a number and unknown names give zero. Auth options reject a zero attempt count
 * through DataAnnotations validation.
 */
using System.ComponentModel.DataAnnotations;
using elralin.Shared.AppSettings;
using elralin.Shared.Constants;

namespace elralin.Tests;

public class SharedRulesTests
{
    [Fact]
    public void Permission_lookup_shares_one_number_per_visibility_scope_and_misses_to_zero()
    {
        // The All and Self scopes must map to the same index.
        Assert.Equal(AdminPermissionNames.GetIndexByPermissionName(AdminPermissionNames.TrainingManagementCompanyAll),
            AdminPermissionNames.GetIndexByPermissionName(AdminPermissionNames.TrainingManagementCompanySelf));
        Assert.NotEqual(0, AdminPermissionNames.GetIndexByPermissionName(AdminPermissionNames.TrainingManagementCompanyCreate));
        // An unknown permission name gives 0.
        Assert.Equal(0, AdminPermissionNames.GetIndexByPermissionName("Admin-Dashboard.View"));
    }

    [Fact]
    public void Options_with_a_zero_count_fail_validation()
    {
        // Checks every property's attributes. The empty collection only receives validation
        // results that are never read.
        static bool Valid(object options) =>
            Validator.TryValidateObject(options, new ValidationContext(options), [], validateAllProperties: true);

        Assert.True(Valid(AuthOptions.Create(maximumAttempts: 5, secondsBlocked: 300)));
        Assert.False(Valid(AuthOptions.Create(maximumAttempts: 0, secondsBlocked: 300)));
    }
}
