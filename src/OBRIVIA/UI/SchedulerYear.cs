using System.Collections.Generic;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Year view modules: holidays (dbo.Holidays), and the events of a scheduler view filtered by one of its object's saved searches.
    /// </summary>
    public static class SchedulerYear
    {
        /// <summary>
        /// The holidays of the module (and everyone's) in [init, end).
        /// </summary>
        public static List<Dictionary<string, object>> GetSchedulerHolidays(string moduleName, DateTime init, DateTime end)
            => SQLUtilities.GetRows("SELECT HolidayDate, Descrip FROM dbo.Holidays WHERE (ModuleName IS NULL OR ModuleName = @moduleName) AND HolidayDate >= @init AND HolidayDate < @end ORDER BY HolidayDate",
                parameters: new { moduleName, init, end });

        /// <summary>
        /// The year view's configuration with its events in [start, end); filter is a saved search id (see GetSchedulerCombo).
        /// </summary>
        public static object GetSchedulerYearConfig(string objName, string objectWhere, string moduleName, DateTime start, DateTime end, string additionalWhere, string filter)
            => SchedulerView.GetSchedulerViewConfig(objName, objectWhere, moduleName, start, end, Board.Where(additionalWhere, Module.FilterWhere(filter, null)), null);

        /// <summary>
        /// The filter combo's options: the saved searches of the module's object, everyone's and the user's.
        /// </summary>
        public static List<Dictionary<string, object>> GetSchedulerCombo(string moduleName)
            => List.LoadFilters(new Module(moduleName)["ObjectName"]).Select(f => new Dictionary<string, object> { ["value"] = f["FilterId"], ["text"] = f["FilterName"] }).ToList();
    }
}
