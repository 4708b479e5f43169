/*
 * Exposes two POST actions under api/backend/Security that forward the request model's fields to
 * Security.SetSecurity and Security.GetObjectKey and return the result as JSON. Both catch every
 * exception and split them into two kinds. An UnauthorizedAccessException becomes a
 * security-warning response carrying its message. Anything else becomes a generic error response
 * labelled with the action, and AjaxError builds both kinds with the current Response.
 */
using OBRIVIA.Backend.Models.Entities.SecurityControllerModel;
using OBRIVIA.Backend.Models;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;
using PostSharp.Patterns.Diagnostics;

namespace OBRIVIA.Backend.Controllers.Entities;
[Route ("api/backend/[controller]/[action]")]
[ApiController]
public class SecurityController : FLXController {
	#region Security

	[BlacklistCheck, Compress]
	[HttpPost]
	[Log (AttributeExclude = true)]
	public ActionResult SetSecurity (SetSecurity setSecurity) {
		try {
			return Json (Security.SetSecurity (setSecurity.SecurityType, setSecurity.SecurityKey, setSecurity.SecurityKey2, setSecurity.SecurityItem, setSecurity.SecurityItemValue, setSecurity.SecurityId, setSecurity.SecurityKey3));
		} catch (Exception ex) {
			// The check compares the exact runtime type name, so a type derived from
			// UnauthorizedAccessException takes the generic error branch instead.
			if (ex.GetType ().ToString () == "System.UnauthorizedAccessException") {
				return Json (AjaxError.AjaxSecurityException ("Security warning", ex.Message, Response, true));
			} else {
				return Json (AjaxError.AjaxException ("Error in SetRoleSecurity", ex, Response, true));
			}
		}
	}

	[BlacklistCheck, Compress]
	[HttpPost]
	[Log (AttributeExclude = true)]
	public ActionResult getObjectKey (getObjectKey getObjectKey) {
		try {
			return Json (Security.GetObjectKey (getObjectKey.SecurityType, getObjectKey.SecurityKey, getObjectKey.SecurityKey2, getObjectKey.SecurityKey3));
		} catch (Exception ex) {
			if (ex.GetType ().ToString () == "System.UnauthorizedAccessException") {
				return Json (AjaxError.AjaxSecurityException ("Security warning", ex.Message, Response, true));
			} else {
				return Json (AjaxError.AjaxException ("Error in getObjectKey", ex, Response, true));
			}
		}
	}

	#endregion Security
}
