/*
 * Exposes daily event statistics as an event-monitoring dataview with the add, save, delete and
 * edit actions blocked, and extends the entity with an EventDesc property.
 */
using Microsoft.AspNetCore.Mvc;
using BelraNo.AppStatistics.Data.Entity;
using BelraNo.AppStatistics.Services;
using BelraNo.Dataview;
using System.ComponentModel.DataAnnotations;

namespace BelraNo.AppStatistics.Data.Dataviews;

/// <summary>
/// 事件统计
/// </summary>
[Dataview( Title = "事件监测",Alias = "see")]
[NotAllowAccessAction("Add","Save","BatchSaveData","DeleteData","BatchDeleteData","GetDetailMainRecId","GetEditDataByRecId")]
public class EverydayEventDv : StatisticsEverydayEvent
{
    public string EventDesc { get; set; }


}
