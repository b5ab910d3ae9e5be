/*
 * Drives the whole program over HTTP through WebApplicationFactory, with the Statistics connection
 * string pointed at a fresh temporary SQLite file. Feed registers app k1 and sends a fixed series
 * of pixels. The assertions read the resulting tables back through the data-view GetData
 * endpoints, flattened to text.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using SqlSugar;
using Xunit;

namespace BelraNo.AppStatistics.Tests;

/// <summary>经 HTTP 驱动整个程序，每个测试一个临时数据库</summary>
public class StatisticsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own database file.
    /// </summary>
    readonly string db = $"Data Source={Path.GetTempFileName()}";
    /// <summary>
    /// Created lazily on first use, so the connection string setting is in place before the host
    /// starts.
    /// </summary>
    HttpClient client => field ??= new WebApplicationFactory<Program>()
        .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Statistics", db)).CreateClient();

    async Task Pixel(string query, string? clientId = null) => Assert.Equal("image/gif",
        (await client.SendAsync(new(HttpMethod.Get, "/mk/app/statistics/" + query) { Headers = { { "client-id", clientId } } })).Content.Headers.ContentType!.MediaType);

    /// <summary>
    /// Joins the named camel-case properties of each row with commas and the rows with semicolons.
    /// A JSON null prints as an empty string, which is why whole-day hours show as nothing between
    /// commas.
    /// </summary>
    async Task<string> Rows(string dataview, params string[] columns) =>
        string.Join(";", (await client.GetFromJsonAsync<JsonElement[]>(dataview + "/GetData"))!.Select(r => string.Join(",", columns.Select(c => r.GetProperty(c)))));

    /// c2 先发事件，故其访问不算新用户
    async Task Feed()
    {
        await client.PostAsJsonAsync("/App/Save", new { key = "k1", name = "Demo" });
        await Pixel("e.gif?k=k1&cn=c2&chn=web&ac=buy&p=%2Fcart");
        await Pixel("a.gif?k=k1&cn=c1&chn=web&a=acc1&p=%2Fhome");
        await Pixel("a.gif?k=k1&cn=c1&chn=web&a=acc1&p=%2Fhome");
        await Pixel("a.gif?k=k1&cn=c1&chn=web&a=acc2&p=%2Fcart");
        // Empty cn with header c2: the expected rows file this access under c2.
        await Pixel("a.gif?k=k1&cn=&chn=web&a=acc3&p=%2Fhome", "c2");
        // Unknown key nope: no row is expected from this pixel or from the event pixel that
        // follows.
        await Pixel("a.gif?k=nope&cn=c1&chn=web&a=acc4&p=%2Fhome");
        // No p parameter: acc5 is absent from the expected rows.
        await Pixel("a.gif?k=k1&cn=c1&chn=web&a=acc5");
        await Pixel("e.gif?k=k1&cn=c1&chn=web&ac=buy&p=%2Fhome");
        await Pixel("e.gif?k=nope&cn=c1&chn=web&ac=buy&p=%2Fhome");
    }

    [Fact]
    public async Task PixelsStoreAccessesAndEventsOfRegisteredApps()
    {
        await Feed();
        ((ISqlSugarClient)new SqlSugarClient(db)).Updateable<Data.Entity.StatisticsAccessRecord>()
            .SetColumns(r => r.CreatedAt == DateTime.Now.AddMinutes(-2)).ExecuteCommand();
        // Every access has been moved two minutes into the past. A repeat of acc1 is then expected
        // to give acc1 status 1 and duration 120, 120 being two minutes in seconds.
        await Pixel("a.gif?k=k1&cn=c1&chn=web&a=acc1&p=%2Fhome");
        Assert.Equal("acc1,c1,/home,1,1,120;acc2,c1,/cart,0,0,0;acc3,c2,/home,0,0,0", await Rows("/AccessRecord", "accessId", "clientNo", "path", "status", "newClient", "duration"));
        Assert.Equal("buy,c2,/cart;buy,c1,/home", await Rows("/EventRecord", "eventName", "clientNo", "path"));
        // One buy row for k1, even though the name came in three times.
        Assert.Equal("buy", await Rows("/Event", "name"));
    }

    [Fact]
    public async Task NotAllowedActionsAnswer403WhileEventsCanBeDeleted()
    {
        // AccessRecord refuses DeleteData and sea refuses Save with 403, while Event allows both.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsync("/AccessRecord/DeleteData?id=1", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsJsonAsync("/sea/Save", new { path = "/x" })).StatusCode);
        var saved = await (await client.PostAsJsonAsync("/Event/Save", new { appId = 1, name = "buy" })).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("buy", await Rows("/Event", "name"));
        await client.PostAsync($"/Event/DeleteData?id={saved.GetProperty("id")}", null);
        Assert.Equal("", await Rows("/Event", "name"));
    }

    [Fact]
    public async Task ReportsCountTheDayOnceHoweverOftenBuilt()
    {
        await Feed();
        // Each report is built twice for today. The second call must add nothing, and the expected
        // counts check this.
        foreach (var report in new[] { "CreateAccessRecordTest", "CreateAccessRecordReportToHour", "CreateEventRecordReportTest", "CreateClientReport" })
            for (var i = 0; i < 2; i++)
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/StatisticsTest/{report}?date={DateTime.Today:yyyy-MM-dd}", null)).StatusCode);
        var hour = DateTime.Now.Hour;
        // The stored k1 accesses are acc1 (c1, /home), acc2 (c1, /cart) and acc3 (c2, /home). So
        // /home has Pv 2 and Uv 2, and /cart has 1 and 1, for the whole day and for the current
        // hour alike.
        Assert.Equal($"/home,,2,2,0;/cart,,1,1,0;/home,{hour},2,2,0;/cart,{hour},1,1,0", await Rows("/sea", "path", "hour", "pv", "uv", "avgDuration"));
        Assert.Equal("buy,2,2", await Rows("/see", "eventName", "count", "uv"));
        // c1 is new because acc1 was flagged 1. c2 is not, because its event came first. Both are
        // active.
        Assert.Equal("1,2", await Rows("/EverydayClientDv", "newClient", "activeClient"));
    }
}
