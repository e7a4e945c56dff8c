/*
 * One selectable security question, with its text and its sort position.
 */
namespace elralin.Application.Responses.Mfa;

public class SecurityQuestionCatalogItemResponse
{
    public Guid Id { get; set; }
    public string Text { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}
