using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>The menus of an application (dbo.Menus), a tree by ParentMenuId.</summary>
    public static class MenuManager
    {
        /// <summary>An application's menus as a tree, each menu with its Children.</summary>
        public static List<Dictionary<string, object>> GetMenus(string appName)
        {
            var menus = SQLUtilities.GetRows("SELECT * FROM dbo.Menus WHERE AppName = @appName ORDER BY OrderNum, MenuId", parameters: new { appName });
            List<Dictionary<string, object>> Children(object parentId) => menus.Where(m => Equals(m["ParentMenuId"], parentId)).Select(m => { m["Children"] = Children(m["MenuId"]); return m; }).ToList();
            return Children(null);
        }

        /// <summary>Adds a menu at the end of an application's main menus; answers its row.</summary>
        public static Dictionary<string, object> AddMenu(string appName)
            => SQLUtilities.GetRows("INSERT INTO dbo.Menus (AppName, Title, OrderNum) VALUES (@appName::varchar, 'New menu', (SELECT COALESCE(MAX(OrderNum), 0) + 1 FROM dbo.Menus WHERE AppName = @appName AND ParentMenuId IS NULL)) RETURNING *",
                parameters: new { appName })[0];

        /// <summary>Deletes a menu and the menus under it.</summary>
        public static bool DeleteMenu(int menuId)
        {
            if (SQLUtilities.ExecuteNonQuery("WITH RECURSIVE Sub AS (SELECT MenuId FROM dbo.Menus WHERE MenuId = @menuId UNION ALL SELECT m.MenuId FROM dbo.Menus m JOIN Sub ON m.ParentMenuId = Sub.MenuId) "
                + "DELETE FROM dbo.Menus WHERE MenuId IN (SELECT MenuId FROM Sub)", parameters: new { menuId }) == 0) throw new LocalizedException($"Menu {menuId} not found");
            return true;
        }

        /// <summary>Moves a menu under a parent (none: main) at an order; later siblings move down.</summary>
        public static bool RelocateMenu(int id, int order, int? parentId)
        {
            if (parentId != null && SQLUtilities.GetValueSQL("WITH RECURSIVE Up AS (SELECT MenuId, ParentMenuId FROM dbo.Menus WHERE MenuId = @parentId UNION ALL SELECT m.MenuId, m.ParentMenuId"
                + " FROM dbo.Menus m JOIN Up ON m.MenuId = Up.ParentMenuId) SELECT bool_or(MenuId = @id) IS NOT false FROM Up", parameters: new { id, parentId }) is true)
                throw new LocalizedException($"Menu {id} cannot go under {parentId}");
            if (SQLUtilities.ExecuteNonQuery("UPDATE dbo.Menus SET OrderNum = OrderNum + 1 WHERE ParentMenuId IS NOT DISTINCT FROM @parentId AND OrderNum >= @order AND MenuId <> @id "
                + "AND AppName = (SELECT AppName FROM dbo.Menus WHERE MenuId = @id); UPDATE dbo.Menus SET ParentMenuId = @parentId, OrderNum = @order WHERE MenuId = @id",
                parameters: new { id, order, parentId }) == 0) throw new LocalizedException($"Menu {id} not found");
            return true;
        }
    }
}
