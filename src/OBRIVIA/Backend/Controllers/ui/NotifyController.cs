using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.NotifyControllerModel;
using OBRIVIA.Utilities.General;

using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Backend.Controllers.ui
{
	/// <summary>
	/// Controller para la gestión de notificaciones (Notify).
	/// </summary>
	[Route("api/backend/[controller]/[action]")]
	[ApiController]
	public class NotifyController : FLXController
	{
		/// <summary>
		/// Obtiene la información de una notificación específica.
		/// </summary>
		/// <param name="getNotice">Modelo con el id de la notificación (NoticeId).</param>
		/// <returns>JSON con la notificación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetNotice(GetNotice getNotice)
		{
			try
			{
				return Json(Notify.GetNotice(getNotice.NoticeId));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting notice", L, Response));
			}
		}

		/// <summary>
		/// Marca una notificación como leída.
		/// </summary>
		/// <param name="setNoticeIsRead">Modelo con el id de la notificación a marcar (NoticeId).</param>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult SetNoticeIsRead(SetNoticeIsRead setNoticeIsRead)
		{
			try
			{
				return Json(Notify.SetNoticeIsRead(setNoticeIsRead.NoticeId));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error setting notice is read", L, Response));
			}
		}

		/// <summary>
		/// Obtiene el valor a mostrar en el badge de notificaciones.
		/// </summary>
		/// <returns>JSON con el valor del badge.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetBadgeValue()
		{
			try
			{
				return Json(Notify.GetBadgeValue());
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting badge value", L, Response));
			}
		}
	}
}
