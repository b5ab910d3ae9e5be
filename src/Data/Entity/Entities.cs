/*
 * Maps each statistics table to a class through SugarTable, and every class shares an Id and
 * creation and update times from the base. The report service reads back one day of raw access and
 * event records, groups them in memory and condenses them into the everyday access, event and
 * client summary rows.
 */
using SqlSugar;

namespace BelraNo.AppStatistics.Data.Entity;

/// <summary>实体基类</summary>
public class EntityBase
{
    public long Id { get; set; }
    /// <summary>
    /// Set to local time when the object is built. The report service picks a day's records by this
    /// value, so a record whose CreatedAt is null is never counted.
    /// </summary>
    public DateTime? CreatedAt { get; set; } = DateTime.Now;
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>统计应用</summary>
[SugarTable("statistics_app")]
public class StatisticsApp : EntityBase { public string? Key { get; set; } public string? Name { get; set; } }

/// <summary>客户端</summary>
[SugarTable("statistics_client")]
public class StatisticsClient : EntityBase { public string? ClientNo { get; set; } public string? UserAgent { get; set; } }

/// <summary>统计事件</summary>
[SugarTable("statistics_event")]
public class StatisticsEvent : EntityBase { public long AppId { get; set; } public string? Name { get; set; } }

/// <summary>访问记录</summary>
[SugarTable("statistics_access_record")]
public class StatisticsAccessRecord : EntityBase
{
    public long AppId { get; set; }
    public long? MemberId { get; set; }
    public string? ChannelKey { get; set; }
    public string? AccessId { get; set; }
    public string? ClientNo { get; set; }
    /// <summary>
    /// Read as a flag: the client report counts distinct ClientNo only over records where this is
    /// 1.
    /// </summary>
    public int NewClient { get; set; }
    public string? Path { get; set; }
    public string? RefererUri { get; set; }
    public int Status { get; set; }
    public int Duration { get; set; }
    public string? Area { get; set; }
    public string? Ip { get; set; }
}

/// <summary>事件记录</summary>
[SugarTable("statistics_event_record")]
public class StatisticsEventRecord : EntityBase
{
    public long AppId { get; set; }
    public long? MemberId { get; set; }
    public string? ChannelKey { get; set; }
    public string? EventName { get; set; }
    public string? ClientNo { get; set; }
    public string? Path { get; set; }
}

/// <summary>每日（或每小时）访问统计</summary>
[SugarTable("statistics_everyday_access")]
public class StatisticsEverydayAccess : EntityBase
{
    public long AppId { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// Null marks a whole-day row and 0–23 an hourly row. Both kinds share the table, but each is
    /// cleared and rebuilt separately.
    /// </summary>
    public int? Hour { get; set; }
    public string? Path { get; set; }
    /// <summary>
    /// Pv is the number of records in a group and Uv the number of distinct ClientNo values in it;
    /// a null ClientNo counts as one value.
    /// </summary>
    public int Pv { get; set; }
    public int Uv { get; set; }
    public int AvgDuration { get; set; }
}

/// <summary>每日事件统计</summary>
[SugarTable("statistics_everyday_event")]
public class StatisticsEverydayEvent : EntityBase
{
    public long AppId { get; set; }
    public DateTime Date { get; set; }
    public string? EventName { get; set; }
    public int Count { get; set; }
    public int Uv { get; set; }
}

/// <summary>每日用户统计</summary>
[SugarTable("statistics_everyday_client")]
public class StatisticsEverydayClient : EntityBase
{
    public long AppId { get; set; }
    public DateTime Date { get; set; }
    public int NewClient { get; set; }
    public int ActiveClient { get; set; }
}
