/*
 * Transaction direction: Credit (0) or Debit (1), with display names.
 */
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums
{
    public enum TransactionTypeEnum
    {
        [Display(Name = "Credit")]
        Credit,
        [Display(Name = "Debit")]
        Debit,
    }
}
