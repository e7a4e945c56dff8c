/*
 * Carries the id and new title of a category to update, with no validation.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests
{
    public class UpdateCategoryRequest
    {
        public Guid Id { get; set; }
        public string Title { get; set; } = null!;
    }
}
