// 替身：厂商数据视图框架（未发布）的最小替代，只含本项目调用的成员。
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using SqlSugar;

namespace BelraNo.Dataview;

/// <summary>数据视图</summary>
public class DataviewAttribute : Attribute
{
    public string? Title { get; set; }
    public string? Alias { get; set; }
}

/// <summary>禁止访问的动作</summary>
public class NotAllowAccessActionAttribute(params string[] actions) : Attribute { public string[] Actions => actions; }

/// <summary>数据视图接口：读取、保存、删除 T 的行</summary>
[Route("[controller]/[action]")]
public class DataviewApiController<T> : Controller where T : class, new()
{
    ISqlSugarClient Db => HttpContext.RequestServices.GetRequiredService<ISqlSugarClient>();
    static readonly PropertyInfo Id = typeof(T).GetProperty("Id")!;

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var action = context.ActionDescriptor.RouteValues["action"]!;
        if (new[] { GetType(), typeof(T) }.SelectMany(t => t.GetCustomAttributes<NotAllowAccessActionAttribute>()).Any(a => a.Actions.Contains(action)))
            context.Result = StatusCode(403);
    }

    [HttpGet]
    public List<T> GetData() => Db.Queryable<T>().ToList();

    [HttpPost]
    public T Save([FromBody] T row)
    {
        if ((long)Id.GetValue(row)! == 0) Db.Insertable(row).ExecuteReturnSnowflakeId();
        else Db.Updateable(row).ExecuteCommand();
        return row;
    }

    [HttpPost]
    public int DeleteData(long id) => Db.Deleteable<T>().Where(r => (long)Id.GetValue(r)! == id).ExecuteCommand();
}

/// <summary>为每个 [Dataview] 类注册以别名（否则类名）命名的数据视图接口</summary>
public static class DataviewMvcBuilderExtensions
{
    public static IMvcBuilder AddDataviews(this IMvcBuilder builder)
    {
        var dataviews = new DataviewControllers();
        builder.PartManager.FeatureProviders.Add(dataviews);
        return builder.AddMvcOptions(o => o.Conventions.Add(dataviews));
    }

    class DataviewControllers : IApplicationFeatureProvider<ControllerFeature>, IControllerModelConvention
    {
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
        {
            foreach (var type in parts.OfType<IApplicationPartTypeProvider>().SelectMany(p => p.Types).Where(t => t.IsDefined(typeof(DataviewAttribute), false)))
                feature.Controllers.Add(typeof(DataviewApiController<>).MakeGenericType(type).GetTypeInfo());
        }

        public void Apply(ControllerModel controller)
        {
            var type = controller.ControllerType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DataviewApiController<>))
                controller.ControllerName = type.GenericTypeArguments[0].GetCustomAttribute<DataviewAttribute>()!.Alias ?? type.GenericTypeArguments[0].Name;
        }
    }
}
