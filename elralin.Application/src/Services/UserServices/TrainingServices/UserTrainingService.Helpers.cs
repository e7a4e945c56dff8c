/*
 * Helpers for the user training service. A grouped database query turns assigned trainings into
 * per-category assigned, pending and completed counters, and a day count turns a deadline into a
 * short message prefix. Stored correct answers are parsed from JSON, or kept as one raw answer.
 * Questions and answers are shuffled in a repeatable per-user order: both shuffles seed Random
 * from the same GUID-derived number and rewrite the Index of the items they swap.
 */
using Microsoft.EntityFrameworkCore;

using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace elralin.Application.Services.UserServices.TrainingServices;

public partial class UserTrainingService : IUserTrainingService, IAppService
{
	private static async Task<UserTrainingAnalyticsResponse> BuildCategoryCountersAsync(
	IQueryable<AssignedTraining> trainingsQuery)
	{
		// The grouping runs in the database and returns one row per category and status pair that
		// has at least one assignment, so pairs with no rows are counted as zero below.
		var grouped = await trainingsQuery
				.GroupBy(a => new
				{
					a.Training.Category,
					a.ProgressStatus
				})
				.Select(g => new
				{
					g.Key.Category,
					g.Key.ProgressStatus,
					Count = g.Count()
				})
				.ToListAsync();

		// Finds the single row for a category and status. For example, a row (Policies, Pending,
		// 3) gives PendingPolicy = 3, and a missing (Courses, Completed) row gives 0.
		int CountOf(TrainingCategoryEnum cat, TrainingProgressStatus? status)
			=> grouped.FirstOrDefault(x => x.Category == cat && x.ProgressStatus == status)
													?.Count ?? 0;
		// Sums the rows of every status in the category, so the assigned count can exceed pending
		// plus completed.
		int AssignedOf(TrainingCategoryEnum cat) => grouped.Where(x => x.Category == cat).Sum(x => x.Count);

		return new UserTrainingAnalyticsResponse
		{
			AssignedCompany = AssignedOf(TrainingCategoryEnum.Company),
			AssignedPolicy = AssignedOf(TrainingCategoryEnum.Policies),
			AssignedProcedure = AssignedOf(TrainingCategoryEnum.Procedures),
			AssignedCourse = AssignedOf(TrainingCategoryEnum.Courses),
			AssignedHippaCourse = AssignedOf(TrainingCategoryEnum.HippaCourses),
			AssignedHippaPolicy = AssignedOf(TrainingCategoryEnum.HippaPolicies),

			PendingCompany = CountOf(TrainingCategoryEnum.Company, TrainingProgressStatus.Pending),
			PendingPolicy = CountOf(TrainingCategoryEnum.Policies, TrainingProgressStatus.Pending),
			PendingProcedure = CountOf(TrainingCategoryEnum.Procedures, TrainingProgressStatus.Pending),
			PendingCourse = CountOf(TrainingCategoryEnum.Courses, TrainingProgressStatus.Pending),
			PendingHippaCourse = CountOf(TrainingCategoryEnum.HippaCourses, TrainingProgressStatus.Pending),
			PendingHippaPolicy = CountOf(TrainingCategoryEnum.HippaPolicies, TrainingProgressStatus.Pending),

			CompletedCompany = CountOf(TrainingCategoryEnum.Company, TrainingProgressStatus.Completed),
			CompletedPolicy = CountOf(TrainingCategoryEnum.Policies, TrainingProgressStatus.Completed),
			CompletedProcedure = CountOf(TrainingCategoryEnum.Procedures, TrainingProgressStatus.Completed),
			CompletedCourse = CountOf(TrainingCategoryEnum.Courses, TrainingProgressStatus.Completed),
			CompletedHippaCourse = CountOf(TrainingCategoryEnum.HippaCourses, TrainingProgressStatus.Completed),
			CompletedHippaPolicy = CountOf(TrainingCategoryEnum.HippaPolicies, TrainingProgressStatus.Completed),
		};
	}


	private static string GetDeadlineMessage(DateOnly deadline)
	{
		var today = DateOnly.FromDateTime(DateTime.UtcNow.Date);

		// Difference in whole calendar days against today's UTC date. A deadline on the 12th with
		// today on the 10th gives 2, which becomes "2 days to".
		var diffDays = deadline.DayNumber - today.DayNumber;

		return diffDays switch
		{
			< 0 => "overdue",
			0 => "Last day to",
			1 => "1 day to",
			_ => $"{diffDays} days to"
		};
	}

	private ICollection<string> DeserializeCorrectAnswers(string correctAnswer)
	{
		if (string.IsNullOrWhiteSpace(correctAnswer))
			return new List<string>();

		// A JSON array such as ["A","B"] yields two answers, and a JSON null yields an empty list.
		// Any parse failure falls back to a one-item list holding the raw string.
		try
		{
			var deserialized = JsonSerializer.Deserialize<ICollection<string>>(correctAnswer);
			return deserialized ?? new List<string>();
		}
		catch
		{
			// wrap single correct answer in a list
			return new List<string> { correctAnswer };
		}
	}

	private List<AssessmentQuestion> ShuffleQuestions(List<AssessmentQuestion> questions, Guid userId)
	{
		// Null or single-item lists are returned unchanged, and their Index values are not
		// touched.
		if (questions == null || questions.Count <= 1)
			return questions;

		var deterministicRandom = new Random(GetDeterministicSeed(userId));
		// Fisher–Yates shuffle from the end. Next(i + 1) picks a slot from 0 to i inclusive.
		for (int i = questions.Count - 1; i > 0; i--)
		{
			var randomIndex = deterministicRandom.Next(i + 1);
			(questions[i], questions[randomIndex]) = (questions[randomIndex], questions[i]);

			// Both swapped slots get an Index equal to their new position.
			questions[i].Index = i;
			questions[randomIndex].Index = randomIndex;
		}
		return questions;
	}

	private ICollection<QuestionAnswer> ShuffleAnswers(List<QuestionAnswer> answers, Guid userId)
	{
		if (answers == null || answers.Count <= 1)
			return answers;

		// Same seed as the question shuffle, so for a given user, equal-length lists get the same
		// permutation.
		var deterministicRandom = new Random(GetDeterministicSeed(userId));
		for (int i = answers.Count - 1; i > 0; i--)
		{
			var randomIndex = deterministicRandom.Next(i + 1);
			(answers[i], answers[randomIndex]) = (answers[randomIndex], answers[i]);

			answers[i].Index = i;
			answers[randomIndex].Index = randomIndex;
		}
		return answers;
	}

	private int GetDeterministicSeed(Guid guid)
	{
		var array = guid.ToByteArray();
		var num = 0;
		// Each byte is shifted in from the right, and a 32-bit int keeps only the last four bytes
		// of the GUID. For example, final bytes 01 02 03 04 give 0x01020304.
		for (var i = 0; i < array.Length; i++)
			num = (num << 8) | array[i];
		return num;
	}
}
