using OBRIVIA.Exceptions;
using OBRIVIA.Localization;
using OBRIVIA.Models;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Microsoft.AspNetCore.Http;
using System;
using System.Text;

namespace OBRIVIA.Backend.Models
{
    /// <summary>
    /// Create new format exceptions for ajax error response
    /// </summary>
    public class AjaxError
    {
        /// <summary>
        /// Transform a Obrivia Exceptions based to a new AjaxError response format
        /// </summary>
        /// <param name="ErrorTitle">Error title to show if exception do not contains other.</param>
        /// <param name="Exception">Obrivia Exception to transform.</param>
        /// <param name="Response">HTTP Response</param>
        /// <returns>AjaxError format</returns>
        public static AjaxErrorData AjaxGenericException(string ErrorTitle, LocalizedException Exception, HttpResponse Response)
        {
            if (Exception.Title != null)
            {
                ErrorTitle = Exception.Title;
            }

            return Exception.Severity switch
            {
                LocalizedException.SeverityTypes.Info => AjaxSecurityException(ErrorTitle, Exception.Message, Response),
                LocalizedException.SeverityTypes.Error => AjaxException(ErrorTitle, Exception, Response),
                LocalizedException.SeverityTypes.Warning => AjaxWarning(ErrorTitle, Exception.Message, Exception, Response),
                _ => AjaxException(ErrorTitle, Exception, Response),
            };
        }

        /// <summary>
        /// Transform a some Exceptions based to a new AjaxError response format
        /// </summary>
        /// <param name="ErrorTitle">Error title to show if exception do not contains other.</param>
        /// <param name="Exception">Exception to transform.</param>
        /// <param name="Response">HTTP Response</param>
        /// <returns>AjaxError format</returns>
        public static AjaxErrorData AjaxException(string ErrorTitle, Exception Exception, HttpResponse Response, bool useToken = true)
        {
            return AjaxMessageException(ErrorTitle, Exception.Message, Exception, Response, useToken);
        }

        /// <summary>
        /// Transform a some Exceptions based to a new AjaxError response format
        /// </summary>
        /// <param name="ErrorTitle">Error title to show if exception do not contains other.</param>
        /// <param name="ErrorMessage">Message to show if exception do not contains other.</param>
        /// <param name="Exception">Exception to transform.</param>
        /// <param name="Response">HTTP Response</param>
        /// <returns>AjaxError format</returns>
        public static AjaxErrorData AjaxMessageException(string ErrorTitle, string ErrorMessage, Exception Exception, HttpResponse Response, bool useToken = true)
        {
            StringBuilder builder = new();
            Exception CurrentException = Exception.InnerException;
            if (Response != null)
            {
                Response.StatusCode = 500;
            }

            AjaxErrorData exception = new()
            {
                Title = ErrorTitle,
                Message = ErrorMessage,
                StackTrace = Exception.StackTrace
            };

            if (useToken)
            {
                Translator Translator = new();
                exception.Title = Translator.Translate(ErrorTitle);
            }

            while (CurrentException != null)
            {
                if (CurrentException.Message != ErrorTitle && CurrentException.Message != ErrorMessage)
                {
                    builder.Append(CurrentException.Message + "\r\n");
                }

                CurrentException = CurrentException.InnerException;
            }

            if (useToken)
            {
                if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator)
                {
                    if (Config.AppSettings.Contains("StackTraceEnabled") && Config.AppSettings["StackTraceEnabled"].Value.ToString().ToLower() == "false")
                    {
                        exception.StackTrace = "";
                    }
                }
            }
            
            exception.InnerMessage = builder.ToString();

            if (useToken)
            {
                AjaxLog(Exception, true);
            }

            return exception;
        }

        /// <summary>
        /// Transform a Security Exception based to a new AjaxError response format
        /// </summary>
        /// <param name="ErrorTitle">Error title to show.</param>
        /// <param name="Message">Message to show.</param>
        /// <param name="Response">HTTP Response</param>
        /// <returns>AjaxError format</returns>
        public static AjaxErrorData AjaxSecurityException(string ErrorTitle, string Message, HttpResponse Response, bool useToken = true)
        {
            if(Response != null)
            {
                Response.StatusCode = 500;
            }

            AjaxErrorData security = new()
            {
                Title = ErrorTitle,
                Message = Message,
                StackTrace = "",
                Msgtype = EajaxExceptionType.Security
            };

            if(useToken)
            {
                Translator Translator = new();
                security.Title = Translator.Translate(ErrorTitle);
                security.Message = Translator.Translate(Message);
            }

            return security;
        }

        /// <summary>
        /// Transform a Warning based to a new AjaxError response format
        /// </summary>
        /// <param name="WarningTitle">Warning title to show.</param>
        /// <param name="Message">Message to show.</param>
        /// <param name="Exception">Source exception.</param>
        /// <param name="Response">HTTP Response</param>
        /// <returns>AjaxError format</returns>
        public static AjaxErrorData AjaxWarning(string WarningTitle, string Message, Exception Exception, HttpResponse Response)
        {
            StringBuilder builder = new();

            Translator Translator = new();

            if (Response != null)
            {
                Response.StatusCode = 500;
            }

            AjaxErrorData warning = new()
            {
                Title = Translator.Translate(WarningTitle),
                Message = Translator.Translate(Message),
                StackTrace = "",
                Msgtype = EajaxExceptionType.Warning
            };

            if(Exception != null)
            {
                Exception CurrentException = Exception.InnerException;
                while (CurrentException != null)
                {
                    builder.Append(CurrentException.Message + "\r\n");
                    CurrentException = CurrentException.InnerException;
                }
                warning.StackTrace = Exception.StackTrace;
            }

            if (!GlobalVars.ConfToken.UserSecurity.IsAdministrator)
            {
                if (Config.AppSettings.Contains("StackTraceEnabled") && Config.AppSettings["StackTraceEnabled"].Value.ToString().ToLower() == "false")
                {
                    warning.StackTrace = "";
                }
            }
            warning.InnerMessage = builder.ToString();

            AjaxLog(Exception, false);

            return warning;
        }


        private static void AjaxLog(Exception Exception, bool isError)
        {
            try
            {
                string projectName = "Obrivia";
                try
                {
                    projectName = Config.AppSettings["ProjectName"].Value;

                }
                catch { }

                if (isError)
                {
                    Util.LogError(Exception.ToString(), projectName);
                }
                else
                {
                    Util.LogWarning(Exception.ToString(), projectName);
                }
            }
            catch (Exception) { }
        }
    }
}
