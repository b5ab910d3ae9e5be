/*
 * Exposes the statistics event entity unchanged as a dataview for event management.
 */
using Microsoft.AspNetCore.Mvc;
using BelraNo.AppStatistics.Data.Entity;
using BelraNo.Dataview;

namespace BelraNo.AppStatistics.Data.Dataviews;

[Dataview(Title = "统计事件管理")]
public class Event : StatisticsEvent

{
}
