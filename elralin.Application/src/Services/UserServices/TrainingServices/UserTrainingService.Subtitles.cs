/*
 * Generates WebVTT subtitles for a stored content attachment and returns the subtitle file's URL.
 * It looks up the attachment's storage path and resolves a download URL, then saves the video to a
 * uniquely named temp file. It runs the Whisper CLI from a Python virtual environment on that file
 * and uploads the resulting .vtt under the "subtitles/" prefix. Lookup, storage and upload
 * failures return ApiResult error responses, and any exception is logged and turned into a
 * server-error result.
 */
using System.Diagnostics;
using System.Dynamic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.Claims;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Extensions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices.TrainingServices;

public partial class UserTrainingService : IUserTrainingService
{
    public async Task<ApiResult<UserVideoSubtitlesResponse>> GetVideoSubtitleAsync(TrainingCategoryEnum type, Guid contentId, Guid attachmentId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            // The session must map to an existing user row; otherwise the request is rejected as
            // unauthorized before any file work starts.
            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var attachment = await _context.ContentAttachments
            .FirstOrDefaultAsync(q => q.Id == attachmentId);

            if (attachment is null)
                return ApiResult.ResponseNotFound("No such content attachment found against the provided id.");

            // The storage result is dynamic, so Status and Location are bound at runtime; a
            // missing member throws, and the catch below handles it.
            dynamic file = await _fileStorage.GetFileUrlAsync(attachment.ContentPath);

            if (file.Status != 200)
                return ApiResult.ResponseServerError("Failed to get file URL.");

            var videoUrl = file.Location;

            string tempFolder = Path.GetTempPath();

            // The GUID prefix gives each request its own file name, so concurrent calls cannot
            // overwrite each other's video or subtitle.
            string videoPath = Path.Combine(tempFolder, Guid.NewGuid().ToString() + "-training-video.mp4");

            using (var http = new HttpClient())
            {
                // The whole video is buffered in memory before it is written to disk.
                var videoBytes = await http.GetByteArrayAsync(videoUrl);
                await File.WriteAllBytesAsync(videoPath, videoBytes);
            }

            string venvPython = "/root/.venv-whisper/bin/python";

            var whisperProcess = new ProcessStartInfo
            {
                FileName = venvPython,
                Arguments = $"-m whisper \"{videoPath}\" --language English --task transcribe --output_format vtt --model tiny",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = tempFolder
            };

            using var process = Process.Start(whisperProcess);
            // Both pipe reads start before either is awaited, so a full stdout or stderr buffer
            // cannot stall the child while the other stream is drained.
            var outputTask = process!.StandardOutput.ReadToEndAsync();
            var errorTask = process!.StandardError.ReadToEndAsync();
            string output = await outputTask;
            string error = await errorTask;
            process.WaitForExit();

            // A non-zero exit becomes an exception, so Whisper's stderr text reaches the caller
            // through the catch block's error message.
            if (process.ExitCode != 0)
                throw new Exception($"Whisper failed: {error}");

            // For example, "abc-training-video.mp4" becomes "abc-training-video.vtt", the file
            // Whisper is expected to write in the working directory.
            string vttPath = Path.ChangeExtension(videoPath, ".vtt");

            if (!File.Exists(vttPath))
                return ApiResult.ResponseServerError("Subtitle file not generated.");

            await using var vttFileStream = File.OpenRead(vttPath);

            dynamic uploadVtt = await _fileStorage.UploadStreamFileAsync(
                vttFileStream,
                $"subtitles/{Path.GetFileName(vttPath)}",
                "text/vtt");

            if (uploadVtt.Status != 200)
                return ApiResult.ResponseServerError("Failed to upload subtitle file.");

            File.Delete(videoPath);
            File.Delete(vttPath);

            // The URL is resolved with the same key used for the upload, so it points to the
            // subtitle file just stored.
            dynamic vttUrl = await _fileStorage.GetFileUrlAsync($"subtitles/{Path.GetFileName(vttPath)}");

            return ApiResult.ResponseSuccess(vttUrl.Location);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in UserTrainingService: {Message}", e.Message);

            // The inner exception's message is preferred when there is one.
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
}
