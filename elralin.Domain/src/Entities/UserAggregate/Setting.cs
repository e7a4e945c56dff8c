/*
 * Holds one user's display preferences (timezone, date and time formats, font size, watermark text
 * and opacity) and links to that User through UserId. The Set methods assign their values without
 * any checks.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.UserAggregate;

public class Setting : BaseEntity, IAuditableEntity
{
    public string Timezone { get; set; }
    public string DateFormat { get; set; }
    public string TimeFormat { get; set; }
    public int FontSize { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// ForeignKey names the User navigation, so this property is the key behind it.
    /// </summary>
    [ForeignKey("User")]
    public Guid UserId { get; set; }
    public string WaterMarkText { get; set; } = "";
    public string Opacity { get; set; } = "";
    public User User { get; set; }

    public void SetTimezone(string timezone) => Timezone = timezone;
    public void SetDateFormat(string dateFormat) => DateFormat = dateFormat;
    public void SetTimeFormat(string timeFormat) => TimeFormat = timeFormat;
}
