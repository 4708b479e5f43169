/*
 * Forwards AI requests from the UI to backend helpers: a chat request to AI.RequestChatGPT, an
 * assistant-settings lookup by id, and a saved-tables query by object filter. Each action catches
 * every exception and returns the payload built by AjaxError.AjaxException as JSON.
 */
using System;
using System.Linq;
using System.Text.Json;
using AhoraMind.Assistant;
using AhoraMind;
using OBRIVIA.Ai;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Objects;
using OBRIVIA.UI;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Mvc;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// This is the Controller for all actions from the AIController
    /// </summary>
    [Microsoft.AspNetCore.Mvc.Route("api/backend/[controller]/[action]")]
    [Microsoft.AspNetCore.Mvc.ApiController]
    public class AIController : Controllers.FLXController
    {
        #region ChatGPT
        /// <summary>
        /// This sends a request to the ChatGPT assistant
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult RequestChatGPT(RequestChatGPTAssistant request)
        {
            try
            {
                // The body's chat object, message text, conversation id and conversation type are
                // passed unchanged, together with a fixed false argument.
                return Json(AI.RequestChatGPT(request.Chat, request.Messages, request.ConversationId, request.ConversationType, false));
            }
            catch (Exception ex)
            {
                return Json(AjaxError.AjaxException("Error in RequestChatGPT", ex, Response, true));
            }
        }

        /// <summary>
        /// This obtains infromation of the AhorMind ChatGPT settings
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult GetChatGPTSetting(AIControllerModel.GetChatGPTSetting request)
        {
            try
            {
                // Settings are loaded by id and then run through VoidSensitiveVars before
                // serialization, so the client receives the object as that call leaves it.
                return Json(Obrivia.AhoraMindProvider.VoidSensitiveVars(Obrivia.AhoraMindProvider.LoadAssistantSettings(request.SettingId)));
            }
            catch(Exception ex)
            {
                return Json(AjaxError.AjaxException($"Error getting ChatGPTSetting {request.SettingId}", ex, Response, true));
            }
           
        }

        /// <summary>
        /// This gets the saved tables
        /// </summary>
        [BlacklistCheck]
        [Compress]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        public ActionResult GetSavedTables(AIControllerModel.GetSavedTabled request)
        {
            try
            {
                // Only the request's ObjectWhere reaches the query.
                return Json(Ai.AI.GetSavedTables(request.ObjectWhere));
            }
            catch(Exception ex)
            {
                return Json(AjaxError.AjaxException($"Error getting ChatGPTSetting {request.ObjectWhere}", ex, Response, true));
            }
          
        }

        #endregion ChatGPT

        #region PRIV_CLASSES

        /// <summary>
        /// Request body for RequestChatGPT. The two conversation fields are declared required,
        /// while Chat and Messages start as a new assistant and an empty string, so they are not
        /// null when the body leaves them out.
        /// </summary>
        public class RequestChatGPTAssistant
        {
            public required string ConversationId { get; set; }
            public required string ConversationType { get; set; }

            public ChatGPTAssistant Chat { get; set; } = new ChatGPTAssistant();
            public string Messages { get; set; } = "";
        }

        #endregion PRIV_CLASSES
    }
}
