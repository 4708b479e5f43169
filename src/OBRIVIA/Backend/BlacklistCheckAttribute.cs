namespace OBRIVIA.Backend
{
    using OBRIVIA.Exceptions;
    using OBRIVIA.Web;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Controllers;
    using Microsoft.AspNetCore.Mvc.Filters;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Check if the User Session matches with bad app areas.
    /// </summary>
    /// <seealso cref="Microsoft.AspNetCore.Mvc.Filters.ActionFilterAttribute" />
    public class BlacklistCheckAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Blacklist firewall
        /// </summary>
        /// <param name="FilterContext"></param>
        public override void OnActionExecuting(ActionExecutingContext FilterContext)
        {
            // Resolve HttpContext
            HttpContext Context = FilterContext.HttpContext;
            HttpRequest Request = Context.Request;
            // Extract parameters
            IDictionary<string, object> ActionParameters = this.GetActionParameters(FilterContext);

            // Priority 1: Blacklist Check
            BlackList security = new BlackList("BlackList");
            if (!security.Check(Request.Method, ActionParameters))
            {
                // Blacklist error is detected
                Sentinel.logBlackListErrors(Request.Method, ActionParameters, Sentinel.eErrorSeverity.ESCritical, GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, security.LastError);
                throw new LocalizedException("Security Check. Operation not allowed", LocalizedException.SeverityTypes.CriticalError);

            }

            // Priority 2: Greylist Check
            BlackList greylist = new BlackList("GreyList");
            if (!greylist.Check(Request.Method, ActionParameters))
            {
                // Greylist error is detected
                Sentinel.logBlackListErrors(Request.Method, ActionParameters, Sentinel.eErrorSeverity.ESWarning, GlobalVars.ConfToken.UserSecurity.UserName, GlobalVars.ConfToken.UserSecurity.UserId, greylist.LastError);
            }
        }

        /// <summary>
        /// Gets Action Parameters
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private IDictionary<string, object> GetActionParameters(ActionExecutingContext context)
        {
            return (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo.GetParameters()
                .Where(pi => context.ActionArguments.ContainsKey(pi.Name))
                .ToDictionary(k => k.Name, v => context.ActionArguments[v.Name]);
        }


    }
}
