/*
 * Answer formats for a question, numbered 0 to 3; the Display labels add slashes and spaces, such
 * as Yes/No for YesNo.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Enums.Training
{
    public enum QuestionTypeEnum
    {
        [Display(Name = "Yes/No")]
        YesNo = 0,
        [Display(Name = "True/False")]
        TrueFalse = 1,
        [Display(Name = "Multi-Options")]
        MultiOptions = 2,
        [Display(Name = "Text Type")]
        TextType = 3
    }
}
