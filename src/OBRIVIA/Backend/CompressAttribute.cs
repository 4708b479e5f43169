namespace OBRIVIA.Backend
{
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;

    /// <seealso cref="Microsoft.AspNetCore.Mvc.Filters.ActionFilterAttribute" />
    public class CompressAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Called before the action method is invoked.
        /// </summary>
        /// <param name="FilterContext">The context.</param>
        public override void OnActionExecuting(ActionExecutingContext FilterContext)
        {
        }
    }
}
