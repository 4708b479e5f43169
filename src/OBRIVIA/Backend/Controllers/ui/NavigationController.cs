using Microsoft.AspNetCore.Mvc;
using OBRIVIA.UI;
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui.NavigationControllerModel;
using OBRIVIA.Utilities.General;

using OBRIVIA.Utilities;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Backend.Controllers.ui
{
	/// <summary>
	/// Controller para la gestión de navegación y estructura de áreas/procesos.
	/// </summary>
	[Route("api/backend/[controller]/[action]")]
	[ApiController]
	public class NavigationController : FLXController
	{
		/// <summary>
		/// Obtiene los nodos principales de navegación.
		/// </summary>
		/// <returns>JSON con los nodos principales de navegación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetMainNodes()
		{
			try
			{
				return Json(Navigation.GetMainNodes());
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting main nodes", L, Response));
			}
		}

		/// <summary>
		/// Obtiene los nodos de navegación.
		/// </summary>
		/// <returns>JSON con la estructura de navegación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetNavNodes()
		{
			try
			{
				return Json(Navigation.GetNavNodes());
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting navigation nodes", L, Response));
			}
		}

		/// <summary>
		/// Obtiene los nodos de navegación por id de padre.
		/// </summary>
		/// <param name="getNodesById">Modelo con el id del padre (ParentId) y HideAutoSQLNodes.</param>
		/// <returns>JSON con la estructura de navegación relacionada al nodo seleccionado.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetNodesById(GetNodesById getNodesById)
		{
			try
			{
				return Json(Navigation.GetNodesById(getNodesById.ParentId, getNodesById.HideAutoSQLNodes));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting nodes by id", L, Response));
			}
		}

		/// <summary>
		/// Obtiene un nodo de área por su identificador.
		/// </summary>
		/// <param name="getAreaNode">Modelo con el id del nodo de área (ParentId).</param>
		/// <returns>JSON con el nodo de área.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetAreaNode(GetAreaNode getAreaNode)
		{
			try
			{
				return Json(Navigation.GetAreaNode(getAreaNode.ParentId));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting area node", L, Response));
			}
		}

		/// <summary>
		/// Obtiene los nodos de procesos para un área dada entre un origen y un destino.
		/// </summary>
		/// <param name="getProcessesNodes">Modelo con AreaId, Source y Target.</param>
		/// <returns>JSON con los nodos de procesos.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult GetProcessesNodes(GetProcessesNodes getProcessesNodes)
		{
			try
			{
				return Json(Navigation.GetProcessesNodes(getProcessesNodes.AreaId, getProcessesNodes.Source, getProcessesNodes.Target));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error getting processes nodes", L, Response));
			}
		}

		/// <summary>
		/// Elimina un nodo de navegación.
		/// </summary>
		/// <param name="deleteNode">Modelo con el id del nodo a eliminar (NodeId).</param>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult DeleteNode(DeleteNode deleteNode)
		{
			try
			{
				return Json(Navigation.DeleteNode(deleteNode.NodeId));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error deleting node", L, Response));
			}
		}

		/// <summary>
		/// Reubica un nodo en el árbol de navegación.
		/// </summary>
		/// <param name="relocateNode">Modelo que contiene Id, ParentId y Order.</param>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult RelocateNode(RelocateNode relocateNode)
		{
			try
			{
				return Json(Navigation.RelocateNode(relocateNode.Id, relocateNode.ParentId, relocateNode.Order.ToString()));
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error relocating node", L, Response));
			}
		}

		/// <summary>
		/// Refresca los nodos de navegación.
		/// </summary>
		/// <returns>JSON con el resultado de la operación.</returns>
		[BlacklistCheck]
		[Compress]
		[HttpPost]
		public ActionResult RefreshNodes()
		{
			try
			{
				return Json(Navigation.RefreshNodes());
			}
			catch (LocalizedException L)
			{
				return Json(AjaxError.AjaxGenericException("Error refreshing nodes", L, Response));
			}
		}
	}
}
