/*
 * Exposes two POST endpoints under api/backend/Storage that pass storage values to and from
 * Storage, both scoped by GlobalVars.ConfToken. Any exception becomes a JSON error from
 * AjaxError.AjaxException.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.Entities.StorageControllerModel;
using OBRIVIA.UI;
using OBRIVIA.Web;

using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.Entities;

[Route("api/backend/[controller]/[action]")]
[ApiController]
public class StorageController : FLXController
{
    [BlacklistCheck, Compress]
    [HttpPost]
    public ActionResult Save(Save save)
    {
        try
        {
            // The posted Properties go to Storage.Save unchanged, and its result is returned as
            // JSON.
            return Json(Storage.Save(save.Properties, GlobalVars.ConfToken));
        }
        catch (Exception ex)
        {
            return Json(AjaxError.AjaxException("Error Saving storage values", ex, Response, true));
        }
    }

    [BlacklistCheck, Compress]
    [HttpPost]
    public ActionResult Load()
    {
        try
        {
            // Only the token is passed, so nothing in the request decides what gets loaded.
            return Json(Storage.Load( GlobalVars.ConfToken));
        }
        catch (Exception ex)
        {
            return Json(AjaxError.AjaxException("Error Saving storage values", ex, Response, true));
        }
    }
}
