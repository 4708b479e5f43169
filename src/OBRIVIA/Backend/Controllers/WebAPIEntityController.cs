/*
 * Exposes a Bearer-authenticated REST surface over generic entities: lists, schemas, views,
 * single-object read/insert/update/delete, named process execution and the current context, with
 * the object name taken from the URL. Each action passes its route, query and body values straight
 * to a static WA_Entity call. Every action except GetCurrentContext maps
 * UnauthorizedAccessException to 401 and any other exception to 400, both carrying the exception
 * message. Two nested action filters wrap every action: one reports blacklist checks before it
 * runs, and the other opens a log entity before the action and completes it afterwards through
 * HttpContext.Items.
 */
using System;
using System.Linq;
using System.Security.Claims;
using DevExpress.XtraReports.Native;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using OBRIVIA.Backend.Models;
using OBRIVIA.UI;
using OBRIVIA.Utilities.General;
using OBRIVIA.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.Annotations;
using System.Text.Json;


namespace OBRIVIA.Backend.Controllers
{

    /// <summary>
    /// Authorization filters run before action filters, so requests rejected by the Bearer scheme
    /// never reach the blacklist or log filters below. [ApiController] also makes invalid bound
    /// models return 400 before an action body runs.
    /// </summary>
    [Microsoft.AspNetCore.Mvc.ApiController]
    public class WebAPIEntityController : Controller
    {
        #region Dump

        /// <summary>
        /// Query values are passed to WA_Entity unchanged. With no query string the call asks for
        /// page 0 with 5000 rows, descriptions included and IsDefined false.
        /// </summary>
        [BlacklistCheckApi]
        [Route("/webapi/list/{ObjectName}")]
        [HttpGet]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult GetCollection(string ObjectName, string filter = "", int page = 0, int pagesize = 5000, string orderBy = "", bool withDescrips = true, bool IsDefined = false)
        {
            try
            {
                return Ok(WA_Entity.GetCollection(ObjectName, filter, page, pagesize, orderBy, withDescrips, IsDefined));
            }
            catch (UnauthorizedAccessException e)
            {
                // Unauthorized(string) answers 401 with the exception message as the body. Any
                // other exception type falls to the next catch and becomes 400.
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        [BlacklistCheckApi]
        [Route("webapi/schema/{ObjectName}")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult GetEntitySchema(string ObjectName)
        {
            try
            {
                // Unlike its neighbours this returns Json, which serializes with the controller's
                // JSON settings instead of negotiating a format through Ok.
                return Json(WA_Entity.GetEntitySchema(ObjectName));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

        }

        [BlacklistCheckApi]
        [Route("webapi/schema/{ObjectName}/{ViewName}")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult GetViewSchema(string ObjectName, string ViewName)
        {
            try
            {
                return Ok(WA_Entity.GetViewSchema(ObjectName, ViewName));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        [BlacklistCheckApi]
        [Route("webapi/list/{ObjectName}/{ViewName}")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult GetView(string ObjectName, string ViewName, string filter = "", int page = 0, int pagesize = 5000, string orderBy = "")
        {
            try
            {
                // Views take no withDescrips or IsDefined flags, only filter, paging (page 0 and
                // 5000 rows by default) and ordering.
                return Ok(WA_Entity.GetView(ObjectName, ViewName, filter, page, pagesize, orderBy));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        [BlacklistCheckApi]
        [Route("webapi/object/{ObjectName}/{Id?}")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult GetEntity(string ObjectName, string Id = "", string filter = "")
        {
            try
            {
                // The route makes Id optional, so a GET to webapi/object/Customer?filter=...
                // arrives here with Id as an empty string and only the filter set. The same
                // template serves PUT and DELETE below; the HTTP verb tells them apart.
                return Ok(WA_Entity.GetEntity(ObjectName, Id, filter));

            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

        }

        [BlacklistCheckApi]
        [Route("webapi/object/{ObjectName}")]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult InsertEntity(string ObjectName, [Microsoft.AspNetCore.Mvc.FromBody] System.Text.Json.JsonDocument data)
        {

            try
            {
                // The body binds as a System.Text.Json document, and its raw text is reparsed into
                // a Newtonsoft JObject, which is the type handed to WA_Entity.
                string scriptJson = data.RootElement.GetRawText();
                // JObject.Parse throws when the body root is not an object, for example a JSON
                // array, and the request then ends in the general catch as 400.
                JObject row = JObject.Parse(scriptJson);
                return Ok(WA_Entity.InsertEntity(ObjectName, row));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (MissingFieldException missing)
            {
                // A missing field gets the same 400-with-message response as any other failure.
                return BadRequest(missing.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }


        }

        [BlacklistCheckApi]
        [Route("webapi/object/{ObjectName}/{Id?}")]
        [Microsoft.AspNetCore.Mvc.HttpPut]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult UpdateEntity(string ObjectName, [Microsoft.AspNetCore.Mvc.FromBody] System.Text.Json.JsonDocument data, string Id = "", string filter = "")
        {
            try
            {
                string scriptJson = data.RootElement.GetRawText();
                JObject row = JObject.Parse(scriptJson);
                // Id and filter travel alongside the parsed row, with the same empty-string
                // defaults as GetEntity.
                return Ok(WA_Entity.UpdateEntity(ObjectName, row, Id, filter));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        [BlacklistCheckApi]
        [Route("webapi/object/{ObjectName}/{Id?}")]
        [Microsoft.AspNetCore.Mvc.HttpDelete]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult DeleteEntity(string ObjectName, string Id = "", string filter = "")
        {
            try
            {
                return Ok(WA_Entity.DeleteEntity(ObjectName, Id, filter));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        [BlacklistCheckApi]
        [Route("webapi/exec/{ProcessName}/{ObjectName?}/{Id?}")]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult ExecProcess(string ProcessName, [Microsoft.AspNetCore.Mvc.FromBody(EmptyBodyBehavior = Microsoft.AspNetCore.Mvc.ModelBinding.EmptyBodyBehavior.Allow)] System.Text.Json.JsonDocument data, string ObjectName = "", string Id = "", string filter = "")
        {
            // Both start empty so that a request with no body still reaches the process, with an
            // empty JObject as its row.
            string scriptJson = "";
            JObject row = new JObject();
            try
            {
                // EmptyBodyBehavior.Allow lets a POST without a body bind data as null instead of
                // failing. The parse therefore runs only when a body exists.
                if (data != null)
                {
                    scriptJson = data.RootElement.GetRawText();
                    row = JObject.Parse(scriptJson);
                }
                // The process result is serialized with Newtonsoft first, so Ok receives a string
                // and the response carries that text. The formatters never get an object to
                // serialize.
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(WA_Entity.ExecProcess(ProcessName, row, ObjectName, Id, filter)));
            }
            catch (UnauthorizedAccessException e)
            {
                return Unauthorized(e.Message);
            }
            catch (Exception e)
            {
                // The 400 body carries the message plus the first two levels of inner messages,
                // joined by a newline. With no inner exception both parts are null, and the
                // concatenation yields just Environment.NewLine.
                return BadRequest(new { Message = e.Message, InnerException = e.InnerException?.Message + Environment.NewLine + e.InnerException?.InnerException?.Message });
            }
        }

        [BlacklistCheckApi]
        [Route("webapi/context")]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [WebAPILog]
        [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Bearer")]
        [EnableCors("WebApiPolicy")]
        public ActionResult GetCurrentContext()
        {
            // There is no try/catch here, so an exception escapes the action. The log filter then
            // records its message from ActionExecutedContext.Exception.
            return Json(WA_Entity.GetCurrentContext());
        }
        #endregion
        #region Filters
        /// <summary>
        /// Passes the action's display name and bound arguments to WA_Entity.LogBlackListErrors
        /// before each decorated action. It sets no Result, so the action proceeds unless that call
        /// throws.
        /// </summary>
        public class BlacklistCheckApiAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext actionContext)
            {
                WA_Entity.LogBlackListErrors(actionContext.ActionDescriptor.DisplayName, actionContext.ActionArguments);
            }
        }

        public class WebAPILogAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext actionContext)
            {

                // The setting must exist and read "true" in any letter case. "True" therefore
                // enables logging, while "1" or "yes" leave it off.
                if (OBRIVIA.Config.AppSettings.Contains("WebAPILog_Enabled") && Config.AppSettings["WebAPILog_Enabled"].Value.ToString().ToLower() == "true")
                {
                    // LogWebApi may return null. In that case nothing is stored, and the
                    // after-action step finds no key and skips the update.
                    EntityObject? webApiLog = WA_Entity.LogWebApi(actionContext.ActionArguments, actionContext.HttpContext.Request.Path, actionContext.HttpContext.Request.Method);

                    if (webApiLog != null)
                    {

                         // HttpContext.Items lives for one request, so the entity reaches
                         // OnActionExecuted of the same request without any field on the shared
                         // attribute instance.
                         actionContext.HttpContext.Items["WebApiLog"] = webApiLog;
                    }

                }
            }

            public override void OnActionExecuted(ActionExecutedContext actionExecutedContext)
            {

                // The flag is checked again and the Items key must exist, so only requests that
                // stored an entity before the action are completed here.
                if (OBRIVIA.Config.AppSettings.Contains("WebAPILog_Enabled") && Config.AppSettings["WebAPILog_Enabled"].Value.ToString().ToLower() == "true" && actionExecutedContext.HttpContext.Items.ContainsKey("WebApiLog"))
                {
                    EntityObject? webApiLog = actionExecutedContext.HttpContext.Items["WebApiLog"] as EntityObject;
                    if (webApiLog != null)
                    {
                        // The result's own status wins when present: Ok gives 200, BadRequest 400,
                        // Unauthorized 401. Results without one, such as Json, fall back to
                        // Response.StatusCode. The result has not executed yet at this point, so
                        // that fallback reads the status as it stands before writing.
                        webApiLog["StatusCode"] = (actionExecutedContext.Result as Microsoft.AspNetCore.Mvc.Infrastructure.IStatusCodeActionResult)?.StatusCode ?? actionExecutedContext.HttpContext.Response?.StatusCode;
                        // This is set only when the action threw without catching, as
                        // GetCurrentContext can. Actions that catch and return 400 log an empty
                        // string.
                        webApiLog["Exception"] = actionExecutedContext.Exception?.Message ?? string.Empty;
                        webApiLog["EndTimeStamp"] = DateTime.Now;
                        // The completed entity, with status, exception text and local end time, is
                        // written back through WA_Entity.UpdateWebApiLog.
                        WA_Entity.UpdateWebApiLog(webApiLog);
                    }
                }

            }


        }

        #endregion Filters
    }
}
