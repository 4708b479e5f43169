using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.OrgChartControllerModel;
using OBRIVIA.Utilities.General;

using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Backend.Controllers.ui
{
	/// <summary>
	/// Controller para la gestión de organigramas (OrgChart).
	/// </summary>
	[Route("api/backend/[controller]/[action]")]
	[ApiController]
	public class OrgChartController : FLXController
	{
		/// <summary>
		/// Obtiene los nodos para mostrar en un organigrama.
		/// </summary>
		/// <param name="getNodes">Modelo con ObjectName, ObjectWhere, ModuleName y PageName.</param>
		/// <returns>JSON con el resultado de la consulta de nodos.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetNodes(GetNodes getNodes)
		{
			try
			{
				return Json(OrgChart.GetNodes(getNodes.ObjectName, getNodes.ObjectWhere, getNodes.ModuleName, getNodes.PageName, null, null));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting nodes", L, Response));
			}
		}
	}
}
