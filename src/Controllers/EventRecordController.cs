/*
 * Logs named events from an anonymous image-beacon endpoint, keyed by app key and client number.
 * Each accepted call creates or refreshes the client row, adds the event name to that app's event
 * catalog the first time it appears, then appends one event record. Event records are only ever
 * inserted, never updated, and every exit returns the same image result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BelraNo.ApiControllerExtensions;
using BelraNo.AppStatistics.Data.Entity;
using BelraNo.AppStatistics.Data.Vos;
using BelraNo.Authorization;
using BelraNo.Dataview;
using SqlSugar;
using System.Text;
using System.Web;

namespace BelraNo.AppStatistics.Controllers;

/// <summary>
/// 事件记录
/// </summary>
[NotAllowAccessAction("Add","Save","BatchSaveData","DeleteData","BatchDeleteData","GetDetailMainRecId","GetEditDataByRecId")]
[ApiDescriptionSettings(Order = 90)]

public class EventRecordController : DataviewApiController<StatisticsEventRecord>
{

    /// <summary>
    /// Every query and write in Event runs through this client as a separate command.
    /// </summary>
    private readonly ISqlSugarClient DbClient;
    private readonly IAuthenticationServiceProvider AuthenticationServiceProvider;


    public EventRecordController(ISqlSugarClient dbClient, IAuthenticationServiceProvider authenticationServiceProvider)
    {
        DbClient = dbClient;
        AuthenticationServiceProvider = authenticationServiceProvider;
    }

    /// <summary>
    /// ac carries the event name; like p, it goes through UrlDecode before it is checked or stored.
    /// </summary>
    [HttpGet("/mk/app/statistics/e.gif"), AllowAnonymous,QueryParameters]
    public IActionResult Event(string k, string cn, string chn, string ac, string? p)
    {
        // A missing path returns before any database work, even though the path is only stored.
        if (p == null)
            return new FileContentResult(Encoding.UTF8.GetBytes(""), "image/gif");

        // When cn is empty, the client number falls back to RequestClientId from the request
        // context, and without an HttpContext it stays null.
        var vo = new SmEventRecordVo()
        {
            AppKey = k,
            ClientNo = string.IsNullOrEmpty(cn)?MkApp.HttpContext?.GetMkReqeustContext().RequestClientId:cn,
            ChannelKey = chn,
            EventName = HttpUtility.UrlDecode(ac),
            Path = HttpUtility.UrlDecode(p)
        };
        // The event name is checked after decoding, so an empty ac records nothing.
        if (!string.IsNullOrEmpty(vo.EventName)
            && !string.IsNullOrEmpty(vo.AppKey)
            && !string.IsNullOrEmpty(vo.ClientNo))
        {


            var request = MkApp.HttpContext?.Request;
            // An unknown app key skips all writes, including the client row.
            var app = DbClient.Queryable<StatisticsApp>().Where(a => a.Key == vo.AppKey).First();
            if (app != null)
            {
                // A new client number inserts a client row with the request's User-Agent; a known
                // one only has UpdatedAt refreshed.
                var client = DbClient.Queryable<StatisticsClient>().Where(sc => sc.ClientNo == vo.ClientNo).First();
                if (client == null)
                {
                    DbClient.Insertable<StatisticsClient>(new StatisticsClient()
                        {
                            ClientNo = vo.ClientNo,
                            UserAgent = request?.Headers.UserAgent.ToString()
                            
                        })
                        .ExecuteReturnSnowflakeId();
                }
                else
                {
                    DbClient.Updateable<StatisticsClient>().SetColumns(a => a.UpdatedAt == DateTime.Now)
                        .Where(a => a.Id == client.Id)
                        .ExecuteCommand();
                }

                // The catalog is unique per app and name: the first "click" for an app inserts a
                // StatisticsEvent row, and later "click" hits count 1 and skip the insert. The
                // same name under another app gets its own row.
                if (DbClient.Queryable<StatisticsEvent>()
                        .Where(a => a.AppId == app.Id && a.Name == vo.EventName).Count() == 0)
                {
                    DbClient.Insertable<StatisticsEvent>(new StatisticsEvent()
                    {
                        Name = vo.EventName,
                        AppId = app.Id
                        
                    }).ExecuteReturnSnowflakeId();
                }
                // MemberId comes from the authentication provider for the current request.
                var memberId = AuthenticationServiceProvider.GetAuthUserId();
                // Each accepted call appends exactly one record, with no check for duplicates.
                DbClient.Insertable<StatisticsEventRecord>(new StatisticsEventRecord()
                    {
                        AppId = app.Id,
                        MemberId = memberId,
                        ChannelKey = vo.ChannelKey,
                        EventName = vo.EventName,
                        ClientNo = vo.ClientNo,
                        Path = vo.Path

                    })
                    .ExecuteReturnSnowflakeId();
            }
            
        }
        return new FileContentResult(Encoding.UTF8.GetBytes(""),"image/gif");
    }
    

}
