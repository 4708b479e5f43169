/*
 * Exposes two POST actions under api/backend/Process that pass the request model's fields to
 * static Process methods and return their results as JSON. Exceptions never propagate: each action
 * catches them and returns a JSON error payload built by AjaxError with the current Response.
 */
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.Entities.ProcessControllerModel;
using PostSharp.Patterns.Diagnostics;

namespace OBRIVIA.Backend.Controllers.Entities;

[Route("api/backend/[controller]/[action]")]
[ApiController]
public class ProcessController : FLXController {
	[BlacklistCheck, Compress]
	[HttpPost]
	[Log (AttributeExclude = true)]
	public ActionResult execProcessByName (execProcessByName execProcessByName) {
		try {
			return Json (Process.ExecProcessChain (execProcessByName.ProcessName, execProcessByName.ObjectName, execProcessByName.ObjectWhere, execProcessByName.ProcessParams, execProcessByName.LastProcessName));
		} catch (Exception ex) {
			// The process name goes to Process.GetMessageException along with the exception, so
			// the error text can refer to the process that failed, next to the raw exception
			// message.
			return Json (AjaxError.AjaxMessageException (ex.Message, Process.GetMessageException (execProcessByName.ProcessName, ex), ex, Response, true));
		}
	}

	[BlacklistCheck, Compress]
	[HttpPost]
	[Log (AttributeExclude = true)]
	public ActionResult getProcessInfoByName (getProcessInfoByName getProcessInfoByName) {

		try {
			return Json (Process.GetProcessInfoByName (getProcessInfoByName.ProcessName));
		} catch (Exception ex) {
			return Json (AjaxError.AjaxException ("Error in getProcessInfoByName", ex, Response, true));
		}
	}

}
