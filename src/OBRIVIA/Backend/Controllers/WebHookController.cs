using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Interfaces;

namespace OBRIVIA.Backend.Controllers
{
    /// <summary>
    /// Hands the calls of /webhook/{webHookId} to the registered web hook; a call with a valid token is authorised.
    /// </summary>
    [ApiController]
    public class WebHookController : Controller
    {
        [AllowAnonymous]
        [HttpGet, HttpPost]
        [Route("webhook/{webHookId}")]
        public ActionResult ProcessWebHook(string webHookId, [FromServices] IWebHook webHook)
        {
            try
            {
                return Ok(webHook.ProcessWebHookConfig(webHookId, User.Identity?.IsAuthenticated == true));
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
    }
}
