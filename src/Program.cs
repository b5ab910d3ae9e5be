/*
 * Web host: controllers plus one data-view controller per [Dataview] class, one database client
 * built from the Statistics connection string and shared across requests, and scoped login and
 * report services.
 */
using BelraNo.AppStatistics.Services;
using BelraNo.Authorization;
using BelraNo.Dataview;
using SqlSugar;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddDataviews();
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<ISqlSugarClient>(new SqlSugarClient(builder.Configuration.GetConnectionString("Statistics")!));
builder.Services.AddScoped<IAuthenticationServiceProvider, AuthenticationServiceProvider>();
builder.Services.AddScoped<SmStatisticsReportService>();
var app = builder.Build();
app.MapControllers();
app.Run();
