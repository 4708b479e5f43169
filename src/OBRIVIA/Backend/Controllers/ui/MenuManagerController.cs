using System.Linq;
using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.MenuManagerControllerModel;
using OBRIVIA.Utilities.General;

using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Backend.Controllers.ui
{
	/// <summary>
	/// Controller para gestión de menús de aplicación (MenuManager).
	/// Proporciona endpoints para obtener, añadir, eliminar y reubicar menús.
	/// </summary>
	[Route("api/backend/[controller]/[action]")]
	[ApiController]
	public class MenuManagerController : FLXController
	{
		/// <summary>
		/// Obtiene los menús de la aplicación.
		/// </summary>
		/// <param name="getAppMenus">Modelo de entrada para obtener menús (AppName).</param>
		/// <returns>JSON con la información de los menús de la aplicación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetAppMenus(GetAppMenus getAppMenus)
		{
			try
			{
				return Json(MenuManager.GetMenus(getAppMenus.AppName));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting Menus by id", L, Response));
			}
		}

		/// <summary>
		/// Añade un nuevo menú a la aplicación.
		/// </summary>
		/// <param name="addNew">Modelo de entrada para añadir menú (AppName).</param>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult AddNew(AddNew addNew)
		{
			try
			{
				return Json(MenuManager.AddMenu(addNew.AppName));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error adding Menu", L, Response));
			}
		}

		/// <summary>
		/// Elimina un menú por su identificador.
		/// </summary>
		/// <param name="deleteMenu">Modelo de entrada con el id del menú a borrar (MenuId).</param>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult DeleteMenu(DeleteMenu deleteMenu)
		{
			try
			{
				return Json(MenuManager.DeleteMenu(deleteMenu.MenuId));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error deleting Menu", L, Response));
			}
		}

		/// <summary>
		/// Reubica un menú en el árbol con el orden y el parentId indicados.
		/// </summary>
		/// <param name="relocateMenu">Modelo de entrada que contiene Id, Order y ParentId.</param>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult RelocateMenu(RelocateMenu relocateMenu)
		{
			try
			{
				return Json(MenuManager.RelocateMenu(relocateMenu.Id, relocateMenu.Order, relocateMenu.ParentId));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error relocating Menu", L, Response));
			}
		}
	}
}
