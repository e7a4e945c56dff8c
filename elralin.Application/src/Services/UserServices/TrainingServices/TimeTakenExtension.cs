/*
 * Formats and totals human-readable training durations. FormatTimeTaken renders a TimeSpan as
 * comma-separated text. SumAndFormatTimeTaken parses duration strings into seconds, adds them up
 * and renders the total in a space-separated "hr/min/sec" style.
 */
using System.Runtime.CompilerServices;
using MediatR;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Models;
using elralin.Application.Models.TrainingCategoryInfo;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities;
using elralin.Infrastructure.Extensions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public static class TimeTakenExtension
    {
        /// <summary>
        /// Components run from days down to minutes, so 1 day 2 h 5 min gives "1 day, 2 hours, 5
        /// min". A zero or negative span adds no part and returns an empty string.
        /// </summary>
        public static string FormatTimeTaken(this TimeSpan timeTaken)
        {
            var parts = new List<string>();

            if (timeTaken.Days > 0)
                parts.Add($"{timeTaken.Days} day{(timeTaken.Days > 1 ? "s" : "")}");

            if (timeTaken.Hours > 0)
                parts.Add($"{timeTaken.Hours} hour{(timeTaken.Hours > 1 ? "s" : "")}");

            if (timeTaken.Minutes > 0)
                parts.Add($"{timeTaken.Minutes} min");

            // Seconds are shown only for spans under one minute, so 45 s gives "45 sec" but 90 s
            // gives just "1 min".
            if (timeTaken.Seconds > 0 && timeTaken.TotalMinutes < 1)
                parts.Add($"{timeTaken.Seconds} sec");

            return string.Join(", ", parts);
        }

        public static string SumAndFormatTimeTaken(this IEnumerable<string> timeStrings)
        {
            int totalSeconds = 0;

            foreach (var str in timeStrings)
            {
                // Only the first number and unit of each string are read. "5 min" adds 300 s, and
                // "1 hour, 5 min" splits into "1" and "hour," and adds only 3600 s. Strings
                // without a leading integer, or with a unit such as "day", add nothing.
                var parts = str.Trim().Split(' ');
                if (parts.Length >= 2 && int.TryParse(parts[0], out int value))
                {
                    if (parts[1].StartsWith("min", StringComparison.OrdinalIgnoreCase))
                        totalSeconds += value * 60;
                    else if (parts[1].StartsWith("hour", StringComparison.OrdinalIgnoreCase) ||
                             parts[1].StartsWith("hr", StringComparison.OrdinalIgnoreCase))
                        totalSeconds += value * 60 * 60;
                    else if (parts[1].StartsWith("sec", StringComparison.OrdinalIgnoreCase))
                        totalSeconds += value;
                }
            }

            var totalTime = TimeSpan.FromSeconds(totalSeconds);
            var formattedParts = new List<string>();

            // Hours come from TotalHours, so whole days fold into the hour count: 90000 s gives
            // "25 hrs" and 3725 s gives "1 hr 2 mins 5 secs".
            if ((int)totalTime.TotalHours > 0)
                formattedParts.Add($"{(int)totalTime.TotalHours} hr{((int)totalTime.TotalHours > 1 ? "s" : "")}");
            if (totalTime.Minutes > 0)
                formattedParts.Add($"{totalTime.Minutes} min{(totalTime.Minutes > 1 ? "s" : "")}");
            if (totalTime.Seconds > 0)
                formattedParts.Add($"{totalTime.Seconds} sec{(totalTime.Seconds > 1 ? "s" : "")}");

            // An empty input, or one where nothing parsed, yields "0 min" instead of an empty
            // string.
            return formattedParts.Count > 0 ? string.Join(" ", formattedParts) : "0 min";
        }
    }
}
