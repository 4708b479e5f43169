using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.NetworkControllerModel;
using OBRIVIA.Utilities.General;

using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Backend.Controllers.ui
{
	/// <summary>
	/// Controller para la gestión de la red de objetos y relaciones.
	/// </summary>
	[Route("api/backend/[controller]/[action]")]
	[ApiController]
	public class NetworkController : FLXController
	{
		/// <summary>
		/// Obtiene los datos de red relacionados con un objeto.
		/// </summary>
		/// <param name="getData">Modelo con ObjectName, ObjectWhere, ModuleName, Details, ParentId, MaxId, ParentObjectName y ParentObjectWhere.</param>
		/// <returns>JSON con los datos de red.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetData(GetData getData)
		{
			try
			{
				return Json(Network.GetData(getData.ObjectName, getData.ObjectWhere, getData.ModuleName, getData.Details, getData.ParentId, getData.MaxId, getData.ParentObjectName, getData.ParentObjectWhere));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting data", L, Response));
			}
		}
	}
}
