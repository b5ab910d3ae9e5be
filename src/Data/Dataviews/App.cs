using BelraNo.AppStatistics.Data.Entity;
using BelraNo.Dataview;

namespace BelraNo.AppStatistics.Data.Dataviews;

/// <summary>统计应用管理</summary>
[Dataview(Title = "统计应用管理")]
public class App : StatisticsApp
{
}
