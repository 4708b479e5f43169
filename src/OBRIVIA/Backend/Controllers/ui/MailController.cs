/*
 * Exposes mail operations to the UI as POST actions under api/backend/Mail/{action}. Each action
 * is a thin wrapper: it takes a request model from MailControllerModel, calls the matching static
 * method on Mail and serializes the result with Json. The controller keeps no state of its own.
 * The two token actions read the account settings and user id from GlobalVars.ConfToken rather
 * than from the request. Every action catches only LocalizedException and turns it into an
 * AjaxError payload; any other exception leaves the action.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using OBRIVIA.Utilities;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http.Features;
using static OBRIVIA.Backend.Models.ui.MailControllerModel;

namespace OBRIVIA.Backend.Controllers.ui
{
    #region snippet_Class
    /// <summary>
    /// The [action] token is replaced by the method name, so the actions are reached as, for
    /// example, POST api/backend/Mail/GetMails. [ApiController] binds each complex parameter from
    /// the request body.
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class MailController : FLXController
    {
        /// <summary>
        /// Every action here carries these same three attributes, so all of them accept POST only,
        /// including reads that take no input.
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetMailConfig(GetMailConfig getMailConfig)
        {
            try
            {
                // The four request fields go through unchanged and positionally, in the order
                // Mail.GetMailConfig declares them.
                return Json(Mail.GetMailConfig(getMailConfig.ModuleName,getMailConfig.PageName,getMailConfig.ObjectName,getMailConfig.ObjectWhere));
            }
            catch (LocalizedException ex)
            {
                // The catch is narrow: only a LocalizedException becomes an error payload, built
                // from a fixed message, the exception and the current Response, and anything else
                // propagates.
                return Json(AjaxError.AjaxGenericException("Error in GetMailHeaders", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetMailFolders()
        {
            try
            {
                // No input is bound here; Mail.GetMailFolders is called with no arguments.
                return Json(Mail.GetMailFolders());
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error in GetMailHeaders", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetMails(GetMails getMails)
        {
            try
            {
                // Nine filter values are forwarded by position, so this order must match
                // Mail.GetMails. Unlike GetMailHeaders, it passes Uid where that action passes a
                // Page number.
                return Json(Mail.GetMails(getMails.Uid, getMails.PageSize, getMails.Folder, getMails.Seen, getMails.MailAddress, getMails.Subject, getMails.Body, getMails.MailDateMin, getMails.MailDateMax));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error in GetMails", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult DownloadMails(DownloadMails downloadMails)
        {
            try
            {
                // Folder goes first and page size second, the reverse of the page-size-first order
                // used for GetMails.
                return Json(Mail.DownloadMails(downloadMails.Folder ,downloadMails.PageSize));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error in DownloadMails", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetMailHeaders(GetMailHeaders getMailHeaders)
        {
            try
            {
                // Takes the same filters as GetMails but pages by Page number. The order of the
                // request's fields does not matter, but the order of these arguments does.
                return Json(Mail.GetMailHeaders(getMailHeaders.Page ,getMailHeaders.PageSize ,getMailHeaders.Folder ,getMailHeaders.Seen ,getMailHeaders.MailAddress ,getMailHeaders.Subject ,getMailHeaders.Body ,getMailHeaders.MailDateMin ,getMailHeaders.MailDateMax));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error in GetMailHeaders", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetMail(GetMail getMail)
        {
            try
            {
                // Mode is forwarded with MessageId untouched, and Mail.GetMail decides how to use
                // it.
                return Json(Mail.GetMail(getMail.MessageId,getMail.Mode));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error in GetMailHeaders", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetMailBadgeValue()
        {
            try
            {
                // No request body is read; the argument is a constant, so every caller triggers
                // the same call.
                return Json(Mail.GetMailBadgeValue(""));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting pending mails to read value", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult refreshMailToken()
        {
            try
            {
                // The account settings and user id come from the shared
                // GlobalVars.ConfToken.UserSecurity, not from the request, so the action works for
                // whichever user that state currently holds.
                return Json(Mail.refreshMailToken(GlobalVars.ConfToken.UserSecurity.EmailAccountSettings, GlobalVars.ConfToken.UserSecurity.UserId));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error refreshing token.", ex, this.Response));
            }
        }

        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult checkMailToken()
        {
            try
            {
                // Takes the same two inputs from GlobalVars as refreshMailToken and shares its
                // error message; only the Mail method called differs.
                return Json(Mail.checkMailToken(GlobalVars.ConfToken.UserSecurity.EmailAccountSettings, GlobalVars.ConfToken.UserSecurity.UserId));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error refreshing token.", ex, this.Response));
            }
        }
    }
    #endregion
}
