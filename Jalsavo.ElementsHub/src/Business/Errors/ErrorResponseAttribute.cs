/*
 * Lets a controller or a single action turn its exceptions into an ErrorInfo response. When an
 * action throws, the exception filter checks the action's declared return type. For IActionResult,
 * ActionResult, their generic forms or a Task of one of these, it replaces the result with the
 * response built by ErrorResponseHelper and marks the exception handled. For any other action the
 * exception is left to propagate further.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Jalsavo.ElementsHub.Business.Errors;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class ErrorResponseAttribute : Attribute, IAsyncExceptionFilter, IAsyncActionFilter
{
  /// <summary>
  /// The action-filter part adds no behaviour of its own and just runs the action.
  /// </summary>
  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) =>
    await next();

  public Task OnExceptionAsync(ExceptionContext context)
  {
    // An action without a ControllerActionDescriptor has no method to inspect, so its exception is
    // left unhandled.
    if (context.ActionDescriptor is ControllerActionDescriptor action)
    {
      var returnType = action.MethodInfo.ReturnType;

      bool isSupported = IsActionResult(returnType) || IsTaskOfActionResult(returnType);

      if (!isSupported)
      {
        return Task.CompletedTask;
      }
    }
    else
    {
      return Task.CompletedTask;
    }

    context.Result = ErrorResponseHelper.CreateErrorResponse(context.Exception);
    // Setting ExceptionHandled stops MVC from rethrowing, so the client gets the ErrorInfo body
    // with its mapped status instead of the raw exception.
    context.ExceptionHandled = true;

    return Task.CompletedTask;
  }

  private static void EnsureAllowedReturnType(FilterContext context)
  {
    if (context.ActionDescriptor is not ControllerActionDescriptor controllerAction)
    {
      throw new InvalidOperationException("[ErrorResponseAttribute] can only be applied to controller actions returning IActionResult, IActionResult<T>, ActionResult, ActionResult<T>, Task<IActionResult>, Task<IActionResult<T>>, Task<ActionResult>, or Task<ActionResult<T>>.");
    }

    var returnType = controllerAction.MethodInfo.ReturnType;
    bool isSupported = IsActionResult(returnType) || IsTaskOfActionResult(returnType);

    if (!isSupported)
    {
      throw new InvalidOperationException(
        "[ErrorResponseAttribute] can only be applied to methods returning IActionResult, IActionResult<T>, ActionResult, ActionResult<T>, Task<IActionResult>, Task<IActionResult<T>>, Task<ActionResult>, or Task<ActionResult<T>>. " +
        $"Actual: {returnType.FullName}");
    }
  }

  private static bool IsActionResult(Type type)
  {
    // IActionResult`1 is matched by the name of the generic definition rather than by type, so any
    // generic type with that name counts.
    return type == typeof(IActionResult)
           || (type.IsGenericType && type.GetGenericTypeDefinition().Name == "IActionResult`1")
           || type == typeof(ActionResult)
           || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ActionResult<>));
  }

  private static bool IsTaskOfActionResult(Type type)
  {
    if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Task<>))
    {
      return false;
    }

    var innerType = type.GetGenericArguments()[0];
    return IsActionResult(innerType);
  }
}
