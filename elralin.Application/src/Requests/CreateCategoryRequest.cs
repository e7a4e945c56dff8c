/*
 * Carries only the title of a category to be created.
 */
namespace elralin.Application.Requests
{
    public class CreateCategoryRequest
    {
        public string Title { get; set; }
    }
}
