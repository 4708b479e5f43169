using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.ObjectsRelationsControllerModel;
using OBRIVIA.Utilities.General;

using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Backend.Controllers.ui
{
	/// <summary>
	/// Controller para la gestión de relaciones entre objetos.
	/// </summary>
	[Route("api/backend/[controller]/[action]")]
	[ApiController]
	public class ObjectsRelationsController : FLXController
	{
		/// <summary>
		/// Obtiene el HTML de las relaciones de un objeto.
		/// </summary>
		/// <param name="getHTML">Modelo con ObjectName, ObjectWhere, ModuleName, PageName y Mode.</param>
		/// <returns>JSON con el HTML generado.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetHTML(GetHTML getHTML)
		{
			try
			{
				return Json(ObjectsRelations.GetHTML(getHTML.ObjectName, getHTML.ObjectWhere, getHTML.ModuleName, getHTML.PageName, getHTML.Mode));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting objects relations HTML", L, Response));
			}
		}
	}
}
