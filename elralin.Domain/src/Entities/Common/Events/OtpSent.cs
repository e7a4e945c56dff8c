using elralin.Domain.Interfaces;
using elralin.Domain.ValueObjects;

namespace elralin.Domain.Entities.Common.Events;

/// <summary>
/// Domain event fired when an OTP is sent to a recipient.
/// </summary>
public record OtpSent(OtpCode Otp, string EmailAddress) : IDomainEvent;
