using System.Web.Mvc;

namespace Portal.Attributes
{
    public class HandleAndLogErrorAttribute : HandleErrorAttribute
    {
        /// <summary>
        /// Called when an action method throws an exception.
        /// </summary>
        /// <param name="filterContext">
        /// The filter context data that describes the current HTTP request and response.
        /// </param>
        public override void OnException(ExceptionContext filterContext)
        {
            // The base handler runs first so that it can pick the error view and set the result
            // before the error is logged.
            base.OnException(filterContext);

            var controller = filterContext.RouteData.Values["controller"];
            var action = filterContext.RouteData.Values["action"];
            // The route values may be null if routing didn't supply them; string formatting then
            // prints them as empty.
            MvcApplication.Trace.ExceptionAsError(
                1,
                filterContext.Exception,
                "An unexpected error occured in the controller {0}, action {1}: {2}",
                controller,
                action,
                filterContext.Exception.Message);
            // Marks the exception handled when a result was set, so it doesn't propagate further up the pipeline.
            if (!(filterContext.Result is EmptyResult))
            {
                filterContext.ExceptionHandled = true;
            }
        }
    }
}
