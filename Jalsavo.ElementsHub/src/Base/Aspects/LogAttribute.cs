using System.Diagnostics;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.ElementsHub.Base.Aspects;

/// <summary>
/// Logs the entry of a controller action and its end with the elapsed time. MVC runs it as an
/// action filter; on other methods it only marks them.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method
    | AttributeTargets.Module | AttributeTargets.Assembly)]
public class LogAttribute : ActionFilterAttribute
{
    /// <summary>
    /// The method being logged.
    /// </summary>
    public MethodBase? Method { get; set; }

    /// <summary>
    /// Measures the time from entry to end.
    /// </summary>
    public Stopwatch? Stopwatch { get; set; }

    /// <summary>
    /// MVC shares one attribute instance between requests, so the method and the timing of a call
    /// stay local to it.
    /// </summary>
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var method = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo;
        var name = method?.DeclaringType != null ? method.DeclaringType.Name + '.' + method.Name : "UnknownMethod";
        RLog.Info(name + ": Entering");
        var stopwatch = Stopwatch.StartNew();

        await next();

        RLog.Info(name + ": Finished after {elapsed} ms", stopwatch.ElapsedMilliseconds);
    }
}
