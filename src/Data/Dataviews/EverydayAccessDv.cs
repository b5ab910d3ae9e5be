/*
 * Exposes daily access statistics as a page-monitoring dataview whose attribute blocks the add,
 * save, delete and edit actions, and adds an Alias property.
 */
using Microsoft.AspNetCore.Mvc;
using BelraNo.AppStatistics.Data.Entity;
using BelraNo.Dataview;

namespace BelraNo.AppStatistics.Data.Dataviews;

/// <summary>
/// 访问统计
/// </summary>
[Dataview(Title = "页面监测",Alias = "sea")]
[NotAllowAccessAction("Add", "Save", "BatchSaveData", "DeleteData", "BatchDeleteData", "GetDetailMainRecId", "GetEditDataByRecId")]
public class EverydayAccessDv : StatisticsEverydayAccess
{

    public string Alias { get; set; }

}
