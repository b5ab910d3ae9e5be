// 替身：厂商 Web 框架（未发布）的最小替代，只含本项目调用的成员；登录服务不重建。
using System.Security.Claims;
using BelraNo.Contexts;

namespace BelraNo
{
    /// <summary>当前请求</summary>
    public static class MkApp { public static HttpContext? HttpContext => new HttpContextAccessor().HttpContext; }

    /// <summary>HttpContext 扩展</summary>
    public static class HttpContextExtensions
    {
        public static MkRequestContext GetMkReqeustContext(this HttpContext context) => new() { RequestClientId = context.Request.Headers["client-id"] };
        public static string? GetRemoteIpAddressToIPv4(this HttpContext context) => context.Connection.RemoteIpAddress?.MapToIPv4().ToString();
    }

    /// <summary>接口文档设置（标记）</summary>
    public class ApiDescriptionSettingsAttribute : Attribute { public int Order { get; set; } }
}

namespace BelraNo.Contexts
{
    /// <summary>请求上下文</summary>
    public class MkRequestContext { public string? RequestClientId { get; set; } }
}

namespace BelraNo.Common
{
    /// <summary>统一结果（标记）</summary>
    public class UnifyProviderAttribute : Attribute { public UnifyProviderAttribute(string name) { } }
}

namespace BelraNo.Common.Utility { }

namespace BelraNo.ApiControllerExtensions
{
    /// <summary>查询参数（标记）</summary>
    public class QueryParametersAttribute : Attribute { }
}

namespace BelraNo.Authorization
{
    /// <summary>登录用户</summary>
    public interface IAuthenticationServiceProvider { long? GetAuthUserId(); }

    /// <summary>登录用户：NameIdentifier 声明</summary>
    public class AuthenticationServiceProvider : IAuthenticationServiceProvider
    {
        public long? GetAuthUserId() => long.TryParse(MkApp.HttpContext?.User.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
    }
}
