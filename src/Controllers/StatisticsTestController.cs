/*
 * Exposes anonymous POST endpoints under the controller/action route that start report generation
 * by passing an optional date to the injected statistics report service. Every call passes true as
 * the second argument, and no action returns a body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BelraNo.AppStatistics.Data.Dataviews;
using BelraNo.AppStatistics.Data.Entity;
using BelraNo.AppStatistics.Data.Vos;
using BelraNo.AppStatistics.Services;
using BelraNo.Common;
using BelraNo.Common.Utility;
using BelraNo.Contexts;
using SqlSugar;
using System;

namespace BelraNo.AppStatistics.Controllers;

[UnifyProvider("MK")]
[AllowAnonymous]
[ApiDescriptionSettings(Order = 90)]
[Route("[controller]/[action]")]
public class StatisticsTestController : ControllerBase
{
    private SmStatisticsReportService SmStatisticsReportService;
    /// <summary>
    /// The service instance comes from dependency injection and is shared by all actions.
    /// </summary>
    public StatisticsTestController(SmStatisticsReportService smStatisticsReportService)
    { 
        SmStatisticsReportService = smStatisticsReportService;
    }

    [HttpPost]
    public void CreateAccessRecordTest(DateTime? date = null)
    {
        // A missing date arrives as null and is passed on unchanged, so the service decides how
        // null is handled.
        this.SmStatisticsReportService.CreateAccessRecordReport(date, true);
    }
    [HttpPost]
    public void CreateEventRecordReportTest(DateTime? date = null)
    {
        this.SmStatisticsReportService.CreateEventRecordReport(date, true);
    }
    [HttpPost]
    public void CreateClientReport(DateTime? date = null)
    {
        this.SmStatisticsReportService.CreateClientReport(date, true);
    }
    [HttpPost]
    public void CreateAccessRecordReportToHour(DateTime? date = null)
    {
        this.SmStatisticsReportService.CreateAccessRecordReportToHour(date, true);
    }
    [HttpPost]
    public void queryTest(SmEventRecordVo vo)
    {

    }
}
