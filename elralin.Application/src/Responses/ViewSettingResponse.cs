/*
 * Holds display settings, mostly as text: time and date format, timezone, watermark text and
 * opacity, plus an integer font size.
 */
namespace elralin.Application.Responses;
public class ViewSettingResponse
{
    public string TimeFormat { get; set; } = null!;
    public string DateFormat { get; set; } = null!;
    public string Timezone { get; set; } = null!;
    public string WaterMarkText { get; set; } = null!;
    public int FontSize { get; set; }
    public string Opacity { get; set; } = null!;
}
