/*
 * Logs page visits from an anonymous image-beacon endpoint and answers every call with the same
 * image result. The first hit for an access id inserts an open visit row. On the way it creates a
 * client row keyed by client number, or refreshes that row's timestamp. A later hit with the same
 * access id closes the visit by setting status 1 and the seconds elapsed since the row was
 * created.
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
/// 访问记录
/// </summary>
[NotAllowAccessAction("Add","Save","BatchSaveData","DeleteData","BatchDeleteData","GetDetailMainRecId","GetEditDataByRecId")]
[ApiDescriptionSettings(Order = 90)]

public class AccessRecordController : DataviewApiController<StatisticsAccessRecord>
{
    /// <summary>
    /// Every query, insert and update in Access runs through this client as a separate command.
    /// </summary>
    private readonly ISqlSugarClient DbClient;
    private readonly IAuthenticationServiceProvider AuthenticationServiceProvider;


    public AccessRecordController(ISqlSugarClient dbClient, IAuthenticationServiceProvider authenticationServiceProvider)
    {
        DbClient = dbClient;
        AuthenticationServiceProvider = authenticationServiceProvider;
        
    }


    /// <summary>
    /// k is the app key, cn the client number, chn the channel, a the access id, p the path and r
    /// the referrer; p and r go through UrlDecode before storage.
    /// </summary>
    [HttpGet("/mk/app/statistics/a.gif"), AllowAnonymous, QueryParameters]
    public IActionResult Access(string k, string cn, string chn, string? a, string? p, string? r)
    {
        // A missing path returns before any database work.
        if (p == null)
            return new FileContentResult(Encoding.UTF8.GetBytes(""), "image/gif");
        // When cn is empty, the client number falls back to RequestClientId from the request
        // context; if there is no HttpContext the fallback is null, and the check below then skips
        // recording.
        var vo = new SmAccessRecordVo()
        {
            AppKey = k,
            ClientNo = string.IsNullOrEmpty(cn) ? MkApp.HttpContext?.GetMkReqeustContext().RequestClientId : cn,
            ChannelKey = chn,
            AccessId = a,
            Path = HttpUtility.UrlDecode(p),
            RefererUri = HttpUtility.UrlDecode(r)
        };
        // Nothing is written unless the access id, the app key and the client number are all
        // non-empty.
        if (!string.IsNullOrEmpty(vo.AccessId)
            && !string.IsNullOrEmpty(vo.AppKey)
            && !string.IsNullOrEmpty(vo.ClientNo))
        {
            var request = MkApp.HttpContext?.Request;
            // An app key with no matching StatisticsApp row records nothing.
            var app = DbClient.Queryable<StatisticsApp>().Where(sa => sa.Key == vo.AppKey).First();
            if (app == null)
                return new FileContentResult(Encoding.UTF8.GetBytes(""), "image/gif");



            var ip = MkApp.HttpContext?.GetRemoteIpAddressToIPv4();
            var routeData = MkApp.HttpContext?.GetRouteData();

            // The access id alone picks the branch: an unseen id inserts a new visit, and a known
            // id closes the existing one.
            var accessRecord = DbClient.Queryable<StatisticsAccessRecord>().Where(sar => sar.AccessId == vo.AccessId)
                .First();
            if (accessRecord != null)
            {
                // Duration is the whole time since creation, not an increment. For example, a row
                // created at 10:00:00 and hit again at 10:02:30 gets Duration 150 and Status 1,
                // and each further hit overwrites it again. The filter also needs ClientNo to
                // match, so a known access id sent with a different client number updates no row
                // and inserts none.
                DbClient.Updateable<StatisticsAccessRecord>().Where(sar => sar.AccessId == vo.AccessId
                                                                           && sar.ClientNo == vo.ClientNo).SetColumns(sar => sar.Status == 1).SetColumns(sar => sar.Duration ==
                    (int)(DateTime.Now - sar.CreatedAt).Value.TotalSeconds).SetColumns(sar=>sar.UpdatedAt == DateTime.Now).ExecuteCommand();

            }
            else
            {
                // The client lookup runs only on a visit's first hit, and its result later decides
                // the NewClient flag.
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
                    DbClient.Updateable<StatisticsClient>().SetColumns(sc => sc.UpdatedAt == DateTime.Now)
                        .Where(sc => sc.Id == client.Id)
                        .ExecuteCommand();
                }
                var memberId = AuthenticationServiceProvider.GetAuthUserId();
                // NewClient is 1 when the client row was created just above and 0 when it already
                // existed. Status 0 and Duration 0 mark the visit as open until the update branch
                // closes it. Area is read from the route's "area" data token.
                DbClient.Insertable<StatisticsAccessRecord>(new StatisticsAccessRecord()
                    {
                        AppId = app.Id,
                        MemberId = memberId,
                        ChannelKey = vo.ChannelKey,
                        AccessId = vo.AccessId,
                        ClientNo = vo.ClientNo,
                        NewClient = client != null ? 0 : 1,
                        Path = vo.Path,
                        RefererUri = vo.RefererUri,
                        Status = 0,
                        Duration = 0,
                        Area = routeData?.DataTokens["area"]?.ToString(),
                        Ip = ip!
                    })
                    .ExecuteReturnSnowflakeId();
            }
            
        }
        return new FileContentResult(Encoding.UTF8.GetBytes(""), "image/gif");
    }
}
