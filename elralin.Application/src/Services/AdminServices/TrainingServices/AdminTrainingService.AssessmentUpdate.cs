/*
 * Applies an admin update request to a stored assessment inside one database transaction, covering
 * its title, its settings and its full set of questions and answer options. The assessment is
 * loaded with its setting, questions and answers, and its scalar fields are overwritten. Questions
 * are then matched against the request: stored questions whose ids are missing from the request
 * are deleted, entries with an id are updated together with their known options, and entries with
 * a blank id are inserted with their options. An empty or missing question list deletes every
 * question and answer instead and sets the total score to zero. MultiOptions and
 * MultiCorrectOptions questions go through ValidateMultiOptionsQuestion or
 * ValidateMultiCorrectOptionsQuestion before they are written, and a failed check throws. The many
 * SaveChangesAsync calls only become permanent at the final commit, and any exception is logged
 * and rethrown without committing.
 */
using AutoMapper;
using FluentEmail.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using elralin.Application.Commands.AdminCommands.TrainingCommands;
using elralin.Application.CQRS.Trainings.Queries;
using elralin.Application.Helpers;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.AssessmentRequests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.CompanyResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponse;
using elralin.Application.Responses.Account;
using elralin.Application.Responses.AdminResponses.AssessmentResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponses.DTOs;
using elralin.Application.Responses.AdminResponses.TrainingResponses.LandingResponses;
using elralin.Application.Responses.Email;
using elralin.Domain.Entities;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.Master_Tables;
using elralin.Domain.Entities.MasterTableEntities.QuestionerEntities;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Assessment;
using elralin.Shared.Enums.Notifications;
using elralin.Shared.Enums.Questioner;
using elralin.Shared.Enums.Training;
using elralin.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using A = System.Diagnostics.Debug;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// The request acts as a full replacement of the question set, not a patch. For example, if
        /// the database holds q1, q2 and q3 and the request holds q1 plus one entry with a blank
        /// id, then q2 and q3 are deleted, q1 is updated and one new question is inserted.
        /// </summary>
        public async Task UpdateAssessments(UpdateModuleAssessment assessment)
        {
            try
            {
                // Because of await using, the transaction is disposed when the method exits. If
                // CommitAsync has not run by then, for example because of an exception, every
                // SaveChangesAsync below is rolled back.
                await using var transaction = await _context.Database.BeginTransactionAsync();
                // Setting, questions and answers are loaded eagerly so that the settings block and
                // the final Update work on fully tracked related data.
                var currentAssessment = await _context.Assessments
                    .Where(q => q.Id == assessment.Id)
                    .Include(q => q.AssessmentSetting)
                    .Include(q => q.AssessmentQuestions).ThenInclude(q => q.QuestionAnswers)
                    .FirstOrDefaultAsync();


                // An unknown Id is not reported as an error. The method skips all edits, commits
                // an empty transaction and returns normally.
                if (currentAssessment is not null)
                {
                    // Missing request values fall back to fixed defaults instead of keeping the
                    // stored value. For example, a null Title stores an empty string.
                    currentAssessment.Title = assessment?.Title ?? "";
                    // The type is always forced to Test, whatever the request contains.
                    currentAssessment.AssessmentType = AssessmentTypeEnum.Test;
                    // Update assessment basic properties
                    if (currentAssessment.AssessmentSetting is not null)
                    {
                        // A null IsRetakeEnabled defaults to true, while the numeric settings
                        // default to 0 and IsShuffle defaults to false. This means a request with
                        // only a Title resets MaxAttemptCount, TotalScore and PassingPercentage to
                        // 0.
                        currentAssessment.AssessmentSetting.IsRetakeEnabled = assessment?.IsRetakeEnabled ?? true;
                        currentAssessment.AssessmentSetting.RetakeDelay = assessment?.RetakeDelay ?? "";
                        currentAssessment.AssessmentSetting.MaxAttemptCount = assessment?.MaxAttemptCount ?? 0;
                        currentAssessment.AssessmentSetting.TotalScore = assessment?.TotalScore ?? 0;
                        currentAssessment.AssessmentSetting.PassingPercentage = assessment?.PassingPercentage ?? 0;
                        currentAssessment.AssessmentSetting.IsShuffle = assessment?.IsShuffle ?? false;
                    }

                    // Title and settings are saved here first; a later question check that throws
                    // rolls them back with the transaction.
                    await _context.SaveChangesAsync();

                    // Handle questions updates
                    if (assessment?.Questions != null && assessment.Questions.Any())
                    {
                        // Questions that are being kept or updated
                        var existingQuestionRequests = assessment.Questions
                            .Where(q => !string.IsNullOrWhiteSpace(q.Id))
                            .ToList();

                        // Get existing questions from database
                        var existingQuestionIds = await _context.AssessmentQuestions
                            .Where(q => q.AssessmentId == currentAssessment.Id)
                            .ToListAsync();

                        // Guid.Parse throws FormatException for any id that is non-blank but not a
                        // GUID. That exception reaches the catch block and nothing is committed.
                        var requestIds = existingQuestionRequests
                            .Select(x => Guid.Parse(x.Id))
                            .ToList();

                        // Remove questions not in the new request
                        var questionsToDelete = existingQuestionIds
                            .Where(q => !requestIds.Contains(q.Id))
                            .ToList();

                        // A stored question is deleted only when its id is absent from the
                        // request. Entries with a blank id never match a stored question.
                        if (questionsToDelete.Any())
                        {
                            _context.AssessmentQuestions.RemoveRange(questionsToDelete);
                            await _context.SaveChangesAsync();
                        }

                        // Questions without an ID are new
                        var newQuestionRequests = assessment.Questions
                            .Where(q => string.IsNullOrWhiteSpace(q.Id))
                            .ToList();

                        // Update existing questions
                        foreach (var questionRequest in existingQuestionRequests)
                        {
                            // Each requested id gets its own query, filtered by id alone, with its
                            // answers loaded for the label fallback below.
                            var existingQuestion = await _context.AssessmentQuestions
                                .Where(q => q.Id == Guid.Parse(questionRequest.Id))
                                .Include(q => q.QuestionAnswers)
                                .FirstOrDefaultAsync();
                            //Validate true answers list for multi options questions
                            //Collect option labels from request answers, fall back to the stored answers
                            var labelsFromRequest = (questionRequest.Answers != null && questionRequest.Answers.Count >= 2)
                                ? questionRequest.Answers.Select(a => a.Label).Where(l => !string.IsNullOrWhiteSpace(l)).ToList()
                                : existingQuestion?.QuestionAnswers?.Select(qa => qa.Label ?? qa.Title ?? "").Where(l => !string.IsNullOrWhiteSpace(l)).ToList() ?? new List<string>();
                            // Labels come from the request only when it carries at least two
                            // answers; otherwise the stored answers are used, each taking Label,
                            // then Title, then an empty string. Blank labels are dropped in both
                            // cases. For example, request labels "A", "B" and " " give ["A", "B"],
                            // while a request with a single answer falls back to the stored
                            // labels.
                            if (questionRequest.QuestionType == QuestionTypeEnum.MultiOptions)
                            {
                                // Validation runs before the existence check below, so a request
                                // whose id matches no row can still throw here.
                                var (isValid, errMsg) = ValidateMultiOptionsQuestion(questionRequest.AcceptedAnswerLabels, labelsFromRequest, questionRequest.Title);
                                // Throwing here stops the loop and rolls back every change made
                                // so far.
                                if (!isValid) throw new InvalidOperationException(errMsg);
                            }
                            if (questionRequest.QuestionType == QuestionTypeEnum.MultiCorrectOptions)
                            {
                                var (isValid, errMsg) = ValidateMultiCorrectOptionsQuestion(questionRequest.AcceptedAnswerLabels, labelsFromRequest, questionRequest.Title);
                                if (!isValid) throw new InvalidOperationException(errMsg);
                            }
                            // A requested id with no matching row is neither updated nor inserted;
                            // it is silently ignored.
                            if (existingQuestion != null)
                            {
                                // Update question properties
                                existingQuestion.Title = questionRequest.Title ?? "";
                                existingQuestion.Index = questionRequest.Index ?? 0;
                                existingQuestion.CorrectAnswer = SerializeCorrectAnswers(questionRequest.AcceptedAnswerLabels);
                                // A null QuestionType becomes the enum's default value.
                                existingQuestion.QuestionType = questionRequest.QuestionType.GetValueOrDefault();
                                existingQuestion.Score = questionRequest.Score ?? 0;

                                // The lookup above did not filter by assessment, so this line sets
                                // the row's owner to the assessment being edited.
                                existingQuestion.AssessmentId = currentAssessment.Id;

                                _context.AssessmentQuestions.Update(existingQuestion);

                                // Update options if provided
                                if (questionRequest.Answers != null && questionRequest.Answers.Count > 0)
                                {
                                    // This loop only edits stored options. Stored options left out
                                    // of the request remain in place, and request options without
                                    // a matching row are not added here.
                                    foreach (var optionRequest in questionRequest.Answers)
                                    {
                                        Guid ansId = Guid.Empty;
                                        // An answer whose Id is missing or not a GUID is skipped,
                                        // so an option sent without an id on an existing question
                                        // is never created.
                                        if (!Guid.TryParse(optionRequest.Id, out ansId))
                                            continue;
                                        var existingOption = await _context.QuestionAnswers
                                            .Where(q => q.Id == ansId)
                                            .FirstOrDefaultAsync();

                                        // An unknown option id is skipped. Matched options are
                                        // saved one at a time, each in its own SaveChangesAsync
                                        // within the transaction.
                                        if (existingOption != null)
                                        {
                                            existingOption.Title = optionRequest.Title ?? "";
                                            existingOption.Index = optionRequest.Index;
                                            existingOption.Label = optionRequest.Label ?? "";
                                            existingOption.AssessmentQuestionId = existingQuestion.Id;
                                            _context.QuestionAnswers.Update(existingOption);
                                            await _context.SaveChangesAsync();
                                        }
                                    }
                                }

                                // Writes the question's own field changes, which are saved even
                                // when the request carries no options.
                                await _context.SaveChangesAsync();
                            }
                        }

                        // No ID provided - ADD new question
                        if (newQuestionRequests.Count > 0)
                        {
                            // New questions are checked against their own request labels only,
                            // since they have no stored answers to fall back on.
                            foreach (var questionRequest in newQuestionRequests)
                            {
                                var options = questionRequest.Answers;
                                //Validate true answers list for multi options questions against the option labels
                                var optionLabels = options?.Select(a => a.Label).Where(l => !string.IsNullOrWhiteSpace(l)).ToList() ?? new List<string>();
                                if (questionRequest.QuestionType == QuestionTypeEnum.MultiOptions)
                                {
                                    var (isValid, errMsg) = ValidateMultiOptionsQuestion(questionRequest.AcceptedAnswerLabels, optionLabels, questionRequest.Title);
                                    if (!isValid) throw new InvalidOperationException(errMsg);
                                }
                                if (questionRequest.QuestionType == QuestionTypeEnum.MultiCorrectOptions)
                                {
                                    var (isValid, errMsg) = ValidateMultiCorrectOptionsQuestion(questionRequest.AcceptedAnswerLabels, optionLabels, questionRequest.Title);
                                    if (!isValid) throw new InvalidOperationException(errMsg);
                                }


                                // Entries with a blank id are always inserted as fresh rows tied
                                // to the current assessment.
                                var newQuestion = new AssessmentQuestion
                                {
                                    AssessmentId = currentAssessment.Id,
                                    Title = questionRequest.Title ?? "",
                                    CorrectAnswer = SerializeCorrectAnswers(questionRequest.AcceptedAnswerLabels),
                                    Score = questionRequest.Score ?? 0,
                                    Index = questionRequest.Index ?? 0,
                                    QuestionType = questionRequest.QuestionType.GetValueOrDefault()
                                };

                                // The question is added to the context before its options are
                                // built, so each option can reference newQuestion.Id.
                                _context.AssessmentQuestions.Add(newQuestion);

                                // Add question options
                                if (questionRequest.Answers != null && questionRequest.Answers.Count > 0)
                                {
                                    foreach (var optionRequest in questionRequest.Answers)
                                    {
                                        // A blank or whitespace Title is stored as an empty
                                        // string. Index is not set on new options.
                                        var newOption = new QuestionAnswer
                                        {
                                            AssessmentQuestionId = newQuestion.Id,
                                            Title = !string.IsNullOrWhiteSpace(optionRequest.Title) ? optionRequest.Title : string.Empty,
                                            Label = optionRequest.Label ?? ""
                                        };
                                        _context.QuestionAnswers.Add(newOption);
                                    }
                                }

                                // Saving once per new question stores it together with its
                                // options. A later question that fails its check rolls back the
                                // earlier ones.
                                await _context.SaveChangesAsync();
                            }
                        }
                    }
                    else
                    {
                        // No valid questions defined: clear existing questions and answers
                        var existingQuestionIds = await _context.AssessmentQuestions
                            .Where(q => q.AssessmentId == currentAssessment.Id)
                            .Include(q => q.QuestionAnswers)
                            .ToListAsync();

                        // This branch is reached when Questions is null or empty; an empty list
                        // wipes every question from the assessment.
                        if (existingQuestionIds.Any())
                        {
                            // Answers are gathered from all questions and removed in their own
                            // save first, so the questions have no dependent rows left when they
                            // are deleted.
                            var allAnswers = existingQuestionIds
                                .SelectMany(q => q.QuestionAnswers ?? Enumerable.Empty<QuestionAnswer>())
                                .ToList();

                            if (allAnswers.Any())
                            {
                                _context.QuestionAnswers.RemoveRange(allAnswers);
                                await _context.SaveChangesAsync();
                            }

                            _context.AssessmentQuestions.RemoveRange(existingQuestionIds);
                            await _context.SaveChangesAsync();
                        }
                        // TotalScore is zeroed after the settings block above may have set it from
                        // the request, so an assessment without questions always ends with a score
                        // of 0.
                        if (currentAssessment.AssessmentSetting is not null)
                        {
                            currentAssessment.AssessmentSetting.TotalScore = 0;
                        }
                    }
                    // Update the assessment
                    _context.Assessments.Update(currentAssessment);
                    await _context.SaveChangesAsync();
                }

                // This call flushes anything still pending; when the assessment was not found,
                // nothing has changed and it writes nothing.
                await _context.SaveChangesAsync();
                // Only this commit makes the earlier saves permanent. Until it runs, none of them
                // are visible outside the transaction.
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown unchanged. Callers see the original
                // exception, for example the InvalidOperationException from a failed option check.
                _logger.LogError(ex, "Error in UpdateAssessments: {Message}", ex.Message);
                throw;
            }
        }
    }
}
