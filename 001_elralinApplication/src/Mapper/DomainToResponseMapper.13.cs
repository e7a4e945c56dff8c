using AutoMapper;
using elralin.Application.Responses;
using elralin.Application.Responses.CertificateResponses;
using elralin.Application.Responses.OrganizationChartResponses;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.ValueObjects;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;
using EntityServiceProviderAgreement = elralin.Domain.Entities.ServiceProviderAggregate.Agreement;
using EntityServiceProviderHipaaDocumentation =
    elralin.Domain.Entities.ServiceProviderAggregate.ServiceProviderHipaaDocumentation;

namespace elralin.Application.Mapper;

public partial class DomainToResponseMapper : Profile
{
    /// <summary>
    /// The maps are declared in the pieces of this class, one method a piece; each piece in the
    /// build is called here.
    /// </summary>
    public DomainToResponseMapper()
    {
        ConfigureMaps7();
        ConfigureMaps8();
    }
}
