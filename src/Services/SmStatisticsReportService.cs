/*
 * Builds daily summary rows from one day's raw records. Each public method picks the day and calls
 * Clear to decide whether to build and to wipe that day's old summaries. It then loads every raw
 * record created that day, groups the records in memory and inserts one summary row per group.
 * Without reCreate, a day that already has summaries is left as it is, so repeated runs add
 * nothing.
 */
using System.Linq.Expressions;
using BelraNo.AppStatistics.Data.Entity;
using SqlSugar;

namespace BelraNo.AppStatistics.Services;

/// <summary>统计报表服务：由某日的访问与事件记录生成每日报表</summary>
public class SmStatisticsReportService(ISqlSugarClient db)
{
    public void CreateAccessRecordReport(DateTime? date = null, bool reCreate = false) => CreateAccessReport(date, reCreate, false);

    public void CreateAccessRecordReportToHour(DateTime? date = null, bool reCreate = false) => CreateAccessReport(date, reCreate, true);

    public void CreateEventRecordReport(DateTime? date = null, bool reCreate = false)
    {
        var day = Day(date);
        // Groups by app and event name. Count is the group size and Uv the number of distinct
        // clients, so one client firing buy twice gives Count 2 and Uv 1.
        if (Clear<StatisticsEverydayEvent>(reCreate, e => e.Date == day))
            foreach (var g in Records<StatisticsEventRecord>(day).GroupBy(r => (r.AppId, r.EventName)))
                db.Insertable(new StatisticsEverydayEvent { AppId = g.Key.AppId, Date = day, EventName = g.Key.EventName, Count = g.Count(), Uv = g.Select(r => r.ClientNo).Distinct().Count() }).ExecuteReturnSnowflakeId();
    }

    public void CreateClientReport(DateTime? date = null, bool reCreate = false)
    {
        var day = Day(date);
        // One row per app. ActiveClient counts every distinct ClientNo seen that day, and
        // NewClient only those with a record flagged 1; c1 flagged once and c2 never gives 1 and
        // 2.
        if (Clear<StatisticsEverydayClient>(reCreate, c => c.Date == day))
            foreach (var g in Records<StatisticsAccessRecord>(day).GroupBy(r => r.AppId))
                db.Insertable(new StatisticsEverydayClient
                {
                    AppId = g.Key,
                    Date = day,
                    NewClient = g.Where(r => r.NewClient == 1).Select(r => r.ClientNo).Distinct().Count(),
                    ActiveClient = g.Select(r => r.ClientNo).Distinct().Count()
                }).ExecuteReturnSnowflakeId();
    }

    /// <summary>
    /// Groups by app and path, and also by the hour of CreatedAt when toHour is set. AvgDuration
    /// truncates the mean, so durations 120 and 0 give 60. CreatedAt! holds because the day-range
    /// filter in Records drops rows whose CreatedAt is null.
    /// </summary>
    void CreateAccessReport(DateTime? date, bool reCreate, bool toHour)
    {
        var day = Day(date);
        // Testing HasValue against toHour limits the check and the deletion to one kind of row, so
        // building hourly rows leaves that day's whole-day rows in place.
        if (Clear<StatisticsEverydayAccess>(reCreate, a => a.Date == day && a.Hour.HasValue == toHour))
            foreach (var g in Records<StatisticsAccessRecord>(day).GroupBy(r => (r.AppId, r.Path, Hour: toHour ? r.CreatedAt!.Value.Hour : (int?)null)))
                db.Insertable(new StatisticsEverydayAccess
                {
                    AppId = g.Key.AppId,
                    Date = day,
                    Hour = g.Key.Hour,
                    Path = g.Key.Path,
                    Pv = g.Count(),
                    Uv = g.Select(r => r.ClientNo).Distinct().Count(),
                    AvgDuration = (int)g.Average(r => r.Duration)
                }).ExecuteReturnSnowflakeId();
    }

    /// <summary>
    /// A null date means yesterday. Any time part is dropped, so a noon timestamp builds its whole
    /// day.
    /// </summary>
    static DateTime Day(DateTime? date) => (date ?? DateTime.Today.AddDays(-1)).Date;

    List<T> Records<T>(DateTime day) where T : EntityBase, new() =>
        db.Queryable<T>().Where(r => r.CreatedAt >= day && r.CreatedAt < day.AddDays(1)).ToList();

    /// 不重建且当天已有报表时返回 false；否则删去当天的报表行后返回 true
    bool Clear<T>(bool reCreate, Expression<Func<T, bool>> ofDay) where T : class, new()
    {
        if (!reCreate && db.Queryable<T>().Where(ofDay).Count() > 0) return false;
        // Runs even when nothing exists yet, and then removes nothing. With reCreate it deletes
        // the old rows so that rebuilding does not double the day's counts.
        db.Deleteable<T>().Where(ofDay).ExecuteCommand();
        return true;
    }
}
