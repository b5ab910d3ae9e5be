/*
 * Parameters carried by the access and event tracking pixels. The fields mirror the access and
 * event record entities, with the string AppKey in place of the numeric AppId.
 */
namespace BelraNo.AppStatistics.Data.Vos;

/// <summary>访问像素参数</summary>
public class SmAccessRecordVo
{
    public string? AppKey { get; set; }
    public string? ClientNo { get; set; }
    public string? ChannelKey { get; set; }
    public string? AccessId { get; set; }
    public string? Path { get; set; }
    public string? RefererUri { get; set; }
}

/// <summary>事件像素参数</summary>
public class SmEventRecordVo
{
    public string? AppKey { get; set; }
    public string? ClientNo { get; set; }
    public string? ChannelKey { get; set; }
    public string? EventName { get; set; }
    public string? Path { get; set; }
}
