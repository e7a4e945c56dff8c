/*
 * Role status where InActive is 0, so the default value is inactive.
 */
namespace elralin.Shared.Enums
{
    public enum RoleStatusEnum
    {
        InActive,
        Active
    }
}
