using System.Web.Mvc;

namespace Portal.Attributes
{
    /// <summary>
    /// Under Mono the continuation of an async action's await has no HttpContext.Current, without which no view
    /// (the action's nor the error view) is found: it is set again from the request's context once the action is done.
    /// </summary>
    public sealed class RestoreHttpContextAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            System.Web.HttpContext.Current = System.Web.HttpContext.Current ?? filterContext.HttpContext.ApplicationInstance?.Context;
        }
    }
}
