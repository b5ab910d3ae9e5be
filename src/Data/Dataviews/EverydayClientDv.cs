using Microsoft.AspNetCore.Mvc;
using BelraNo.AppStatistics.Data.Entity;
using BelraNo.Dataview;

namespace BelraNo.AppStatistics.Data.Dataviews;

/// <summary>
/// 每日访问统计
/// </summary>
[Dataview(Title = "每日用户报告")]
[NotAllowAccessAction("Add", "Save", "BatchSaveData", "DeleteData", "BatchDeleteData", "GetDetailMainRecId", "GetEditDataByRecId")]
public class EverydayClientDv : StatisticsEverydayClient
{

}
