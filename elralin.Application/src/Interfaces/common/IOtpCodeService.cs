/*
 * Declares OTP code generation and verification, both keyed by user id, target type and OTP type;
 * generation also takes the code's lifetime as a TimeSpan.
 */
using elralin.Shared.Abstractions;
using elralin.Domain.Entities.Common;
using elralin.Shared.Enums;
using System;
using System.Threading.Tasks;

namespace elralin.Application.Interfaces.common;

public interface IOtpCodeService : IAppService
{
    Task<OtpCode> GenerateAsync(Guid userId, OtpTargetType target, OtpType type, TimeSpan expiresIn);
    Task<bool> VerifyAsync(Guid userId, OtpTargetType target, OtpType type, string code);
}
