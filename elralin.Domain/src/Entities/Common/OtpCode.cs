/*
 * One-time code for a user, with a target, a type, an expiry and a used flag. The two methods only
 * change or read the object in memory; neither one saves anything.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.Common
{
    public class OtpCode : BaseEntity, IAggregateRoot, IAuditableEntity
    {
        public string Code { get; set; } = string.Empty;

        [Column(TypeName = "nvarchar(100)")]
        public OtpTargetType Target { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public OtpType Type { get; set; }

        public DateTime ExpiresAt { get; set; }

        public bool IsUsed { get; set; }

        public Guid UserId { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public User User { get; set; }
        public DateTime? UpdatedAt { get; set; }

        public void MarkAsUsed() => IsUsed = true;
        /// <summary>
        /// Expiry is strict and in UTC. With ExpiresAt at 10:05:00 UTC, the code is still valid at
        /// exactly 10:05:00 and expired one tick later, whatever IsUsed holds.
        /// </summary>
        public bool IsExpired() => DateTime.UtcNow > ExpiresAt;
    }
}
