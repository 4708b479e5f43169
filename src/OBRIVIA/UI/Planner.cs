using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Planner modules: the module's SQL gives the rows (groups), its object the cards, placed by the settings' DateField and GroupField (the group rows' field
    /// of the same name) and ordered by OrderBy; its template is the card. A planner mode (plannerModeId, modeCardId) is the planner module's name.
    /// </summary>
    public static class Planner
    {
        /// <summary>
        /// The planner: its days for the start date and mode (day, week from Monday, month), its groups with the cards of each day, and the cards to drag onto it.
        /// </summary>
        public static object GetPlannerConfig(string objectName, string objectWhere, string moduleName, string pageName, string additionalWhere, string groupsFilter, string draggableFilter,
            DateTime plannerInitDate, string plannerInitMode, object filterValues, string searchId, bool timeMode, object defaults)
        {
            var module = new Module(moduleName);
            DateTime first = plannerInitMode == "month" ? plannerInitDate.Date.AddDays(1 - plannerInitDate.Day) : plannerInitMode == "day" ? plannerInitDate.Date : plannerInitDate.Date.AddDays(-(((int)plannerInitDate.DayOfWeek + 6) % 7));
            DateTime last = plannerInitMode == "month" ? first.AddMonths(1) : first.AddDays(plannerInitMode == "day" ? 1 : 7);
            var days = Enumerable.Range(0, (last - first).Days).Select(day => first.AddDays(day)).ToList();
            string dateField = module.Settings["DateField"]?.ToString(), groupField = module.Settings["GroupField"]?.ToString();
            var cards = Cards(module, Board.Overlaps(dateField, null, first, last), additionalWhere, Module.FilterWhere(searchId, filterValues), Module.FilterWhere(null, defaults));
            return new
            {
                Title = module["Title"],
                Mode = plannerInitMode,
                TimeMode = timeMode,
                Days = days,
                Groups = module.GetRows(Module.CurrentRow(objectName, objectWhere), groupsFilter).Select(group => new
                {
                    Group = group,
                    Cells = days.Select(day => cards.Where(card => card[groupField]?.ToString() == group[groupField]?.ToString() && Convert.ToDateTime(card[dateField]).Date == day).ToList())
                }),
                Draggable = GetCardModeDraggableCards(moduleName, draggableFilter, defaults)
            };
        }

        /// <summary>
        /// The cards of one cell: a group's on a day.
        /// </summary>
        public static List<Dictionary<string, object>> GetCellListCards(string plannerModeId, DateTime cellDay, string cellRowId)
        {
            var module = new Module(plannerModeId);
            return Cards(module, Board.Overlaps(module.Settings["DateField"]?.ToString(), null, cellDay.Date, cellDay.Date.AddDays(1)), Module.FilterWhere(null, new JsonObject { [module.Settings["GroupField"]?.ToString() ?? ""] = cellRowId }));
        }

        /// <summary>
        /// The cards not yet planned (no date), that the group filter and the defaults ({"Field": value}) pick.
        /// </summary>
        public static List<Dictionary<string, object>> GetCardModeDraggableCards(string modeCardId, string groupFilter, object defaults)
        {
            var module = new Module(modeCardId);
            return Cards(module, $"{module.Settings["DateField"]} IS NULL", groupFilter, Module.FilterWhere(null, defaults));
        }

        private static List<Dictionary<string, object>> Cards(Module module, params string[] conditions)
            => Board.Cards(Board.Rows(module["ObjectName"], null, module.Settings["OrderBy"]?.ToString(), conditions), module["ObjectName"], module["Template"]);
    }
}
