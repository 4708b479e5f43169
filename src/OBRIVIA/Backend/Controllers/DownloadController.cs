/*
 * Serves a stored file named by a token in the POST body: the token is resolved to a Download
 * record, the file is checked for existence and expiry, and the response is a thumbnail, an inline
 * view or a named attachment. Guest access depends on the AllowGuest app setting; otherwise the
 * caller must be authenticated. Files flagged DeleteAfterDownload are deleted in a finally block
 * after the response has been built, which is why the streams are opened with FileShare.Delete.
 */
using OBRIVIA.Models.ui;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using System.IO;
using static OBRIVIA.Models.ui.DownloadControllerModel;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// Controller used for all the downloads out of popup window
    /// </summary>
    [Route("api/backend/[controller]/[action]")]
    [ApiController]
    public class DownloadController : Controller
    {
        //Allow Guest
        /// <summary>
        /// Main API download
        /// </summary>
        /// <param name="downloadParams">Json parameters</param>
        /// <returns>Return the file</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.AllowAnonymous]
        public async Task<IActionResult> GetDownload([FromBody] DownloadParams downloadParams)
        {
            // The AllowAnonymous attribute only lets the request reach this point: unless
            // AllowGuest exists and reads "true" in any letter case, an unauthenticated caller
            // gets a 401.
            if (!Config.AppSettings.Contains("AllowGuest") || Config.AppSettings["AllowGuest"].Value.ToString().ToLower() != "true")
            {
                if (User.Identity.IsAuthenticated)
                {
                    // Check if the access_token is provided in the query string
                    var accessTokenQuery = Request.Query["access_token"]; // Retrieve 'access_token' from query
                    if (!string.IsNullOrEmpty(accessTokenQuery))
                    {
                    }
                }
                else
                {
                    return Unauthorized("401 Unauthorized");
                }
            }

            // This stays the type for thumbnails, and it is the fallback when the file extension
            // is unknown.
            string contentType = "application/octet-stream";
            bool viewFile = false;

            string token = downloadParams.id;
            // A blank onZoom counts as false, so the thumbnail branch runs only when a value
            // converts to true.
            bool isMiniature = Convert.ToBoolean(
                Util.IsBlank(downloadParams.onZoom) ? false : downloadParams.onZoom
            );

            string size = downloadParams.size;

            // Only the exact, case-sensitive value "view" serves the file inline without a
            // download name.
            if (downloadParams.mode == "view")
            {
                viewFile = true;
            }

            // The token is URL-decoded before the lookup, so an encoded token still matches the
            // stored one.
            token = System.Net.WebUtility.UrlDecode(token);

            Download downloadInfo = Download.GetDocumentFromToken(token);
            if (downloadInfo == null)
                return NotFound("File Not found");

            var fileInfo = new FileInfo(downloadInfo.Path);
            if (!fileInfo.Exists)
                return NotFound("File Not found");

            #region CheckValidity
            // An expired link returns 500 rather than 404, and a file flagged for deletion is
            // removed before that response.
            if (downloadInfo.ExpiredDate.HasValue)
            {
                if (downloadInfo.ExpiredDate.Value < DateTime.Now)
                {
                    if (downloadInfo.DeleteAfterDownload)
                    {
                        fileInfo.Delete();
                    }
                    return StatusCode(500, "Link expired: This document is no longer available.");
                }
            }

            #endregion
            try
            {
                if (isMiniature)
                {
                    // Get true width & height
                    int width = 0, height = 0;

                    // For example, "200x150" gives width 200 and height 150; "abcx150" leaves
                    // width at 0 because TryParse fails.
                    if (!string.IsNullOrWhiteSpace(size) && size.Contains("x"))
                    {
                        var splitted = size.Split('x');
                        if (splitted.Length == 2)
                        {
                            int.TryParse(splitted[0], out width);
                            int.TryParse(splitted[1], out height);
                        }
                    }

                    byte[] miniature = Util.GetMiniature(downloadInfo.Path, width, height);

                    // If no thumbnail bytes come back, the whole file is streamed instead, named
                    // from downloadInfo.Name.
                    if (miniature != null && miniature.Length > 0)
                    {
                        return File(miniature, contentType);
                    }
                    else
                    {
                        return File(new FileStream(downloadInfo.Path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete), contentType,
                           System.IO.Path.GetFileName(downloadInfo.Name));
                    }
                }
                // FileShare.Delete lets the finally block delete the file while the returned
                // FileResult is still streaming it.
                FileStream fileToDownload = new FileStream(downloadInfo.Path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

                Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider provider = new FileExtensionContentTypeProvider();

                // The type is looked up from the extension, so "report.pdf" maps to
                // "application/pdf".
                if (!provider.TryGetContentType(fileInfo.Name, out contentType))
                {
                    contentType = "application/octet-stream";
                }

                if (viewFile)
                {
                    return File(fileToDownload, contentType);
                }
                else
                {
                    // The attachment name is the stored Name when it is not blank, and otherwise
                    // the file's name on disk.
                    return File(fileToDownload, contentType, !Util.IsBlank(downloadInfo.Name) ?
                        downloadInfo.Name : fileInfo.Name);
                }
            }

            finally
            {
                // This runs on every exit from the try block, including the thumbnail and fallback
                // returns.
                if (downloadInfo.DeleteAfterDownload)
                {
                    fileInfo.Delete();
                }
            }
        }

        /// <summary>
        /// This always returns false.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
