/*
 * Carries the answers to two breach-determination factors. Factor3Response asks four questions
 * about evidence of how PHI was handled, and Factor4Response asks four about safeguards and
 * mitigation. Each answer is a nullable FactorAnswerEnum, so a question can hold no answer at all.
 */
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class Factor3Response : FactorResponseBase
    {
        public FactorAnswerEnum? EvidencePHIAccessed { get; set; }
        public FactorAnswerEnum? EvidencePHIWasViewedOrUnderstood { get; set; }
        public FactorAnswerEnum? EvidencePHIWasCopiedDownloadedOrExfiltrated { get; set; }
        public FactorAnswerEnum? EvidencePHIWasUsedInHarmfulManner { get; set; }
    }

    public class Factor4Response : FactorResponseBase
    {
        public FactorAnswerEnum? WereSafeguardsInPlace { get; set; }
        public FactorAnswerEnum? WereMitigationStepsTakenPromptly { get; set; }
        public FactorAnswerEnum? RecipientAskedToDeleteOrDestroy { get; set; }
        public FactorAnswerEnum? RecipientConfirmedCompliance { get; set; }
    }
}
