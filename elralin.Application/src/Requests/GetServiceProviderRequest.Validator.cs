/*
 * Declares the field selector for service-provider lists and a FluentValidation validator for
 * GetServiceProviderRequest that defines no rules.
 */
using FluentValidation;
using elralin.Application.Abstractions;
using elralin.Application.CqrsAbstractions;
using elralin.Application.Responses;
using elralin.Shared.Responses;
using elralin.Shared.Result;


namespace elralin.Application.Requests
{
    public partial class GetServiceProviderRequest
    {
    }

    /// <summary>
    /// No values are set explicitly, so inserting a member shifts the numbers of the members after
    /// it.
    /// </summary>
    public enum GetServiceProviderRequestQueryType
    {
        All,
        Provider,
        Type,
        Agreements,
        RiskAssessment,
        RiskLevel
    }

    public class GetServiceProviderRequestValidator : AbstractValidator<GetServiceProviderRequest>
    {
        public GetServiceProviderRequestValidator()
        {
        }
    }
}
