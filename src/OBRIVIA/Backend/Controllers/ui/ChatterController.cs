/*
 * Handles chatter messages attached to objects: listing them for an object, creating, updating and
 * deleting a message, and a SetMentions call that takes only an object name. Each action forwards
 * its request fields to the static Chatter helpers, turning object ids into strings with ToString
 * first, and answers with JSON. Only LocalizedException is converted into an AjaxGenericException
 * payload; any other exception leaves the action uncaught.
 */
using System.Linq;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Utilities.General;
using PostSharp.Patterns.Diagnostics;
using static OBRIVIA.UI.Chatter;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// This is the Controller for all actions from the ChatterController
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Route("api/backend/[controller]/[action]")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    public class ChatterController : Controllers.FLXController
    {

        #region chatter

        /// <summary>
        /// This gets all ChaterMessages from a certain object by ID
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult GetMessages(ChatterControllerModel.GetMessages getMessages)
        {
            try
            {
                // GetMessages needs both the object name and its id, and Chatter receives the id
                // as text.
                return Json(Chatter.GetMessages(getMessages.ObjectName, getMessages.ObjectId.ToString()));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting messages", ex, Response));
            }
        }

        /// <summary>
        /// This sets a Comment for the Objects
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult SetMessage(ChatterControllerModel.SetMessage setMessage)
        {
            try
            {
                // Arguments are positional, so this order must stay in step with
                // Chatter.SetMessage. The parent message sits between the destination id and the
                // content.
                return Json(Chatter.SetMessage(setMessage.DestinationObjectName, setMessage.DestinationObjectId.ToString(), setMessage.DestinationParentMessage, setMessage.Content, setMessage.Attachments, setMessage.ContentMarked, setMessage.Mentions, setMessage.ChatterLink));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error setting message", ex, Response));
            }
        }

        /// <summary>
        /// This updates a Comment for the Objects BY ID
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult UpdateMessage(ChatterControllerModel.UpdateMessage updateMessage)
        {
            try
            {
                // UpdateMessage puts MessageId first and the destination name and id after the
                // content fields, which differs from SetMessage. Copying arguments between the two
                // calls needs them rearranged.
                return Json(Chatter.UpdateMessage(updateMessage.MessageId, updateMessage.Content, updateMessage.Attachments, updateMessage.ContentMarked, updateMessage.Mentions, updateMessage.DestinationObjectName, updateMessage.DestinationObjectId.ToString(), updateMessage.ChatterLink));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error setting message", ex, Response));
            }
        }

        /// <summary>
        /// This deletes a Comment by ID for the objects
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult DeleteMessage(ChatterControllerModel.DeleteMessage deleteMessage)
        {
            try
            {
                // Deletion is keyed by MessageId, with the destination name and id passed along
                // with it.
                return Json(Chatter.DeleteMessage(deleteMessage.MessageId, deleteMessage.DestinationObjectName, deleteMessage.DestinationObjectId.ToString()));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error setting message", ex, Response));
            }
        }

        /// <summary>
        /// This obtains Mentions for the Objects by ObjectName
        /// </summary>
        [Log]
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult SetMentions(ChatterControllerModel.SetMentions setMentions)
        {
            try
            {
                // Only ObjectName from the request is used; no other request field reaches
                // Chatter.SetMentions.
                return Json(Chatter.SetMentions(setMentions.ObjectName));
            }
            catch (LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error setting message", ex, Response));
            }
        }

        #endregion
    }
}
