using System.Text.Json.Nodes;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Scheduler view modules: the module's object's events, by the fields its settings name (as Scheduler's); settings Where, filled from the current row, picks them.
    /// </summary>
    public static class SchedulerView
    {
        /// <summary>
        /// The module's scheduler configuration.
        /// </summary>
        public static object GetSchedulerConfig(string moduleName) => Scheduler.GetSchedulerConfig(moduleName);

        /// <summary>
        /// The view's configuration (the given one, else the module's settings) with its events in the period [start, end).
        /// </summary>
        public static object GetSchedulerViewConfig(string objName, string objectWhere, string moduleName, DateTime start, DateTime end, string additionalWhere, JsonObject schedulerConfig)
        {
            var module = new Module(moduleName);
            var settings = schedulerConfig ?? module.Settings;
            string Setting(string name) => settings[name]?.ToString();
            string where = Module.Fill(Setting("Where"), Module.CurrentRow(objName, objectWhere), true);
            return new
            {
                Config = settings,
                Events = Scheduler.GetSchedulerResult(module["ObjectName"] ?? objName, Setting("ViewName"), start, end, Setting("StartDate"), Setting("EndDate"), Setting("StartTime"), Setting("EndTime"), Setting("Duration"),
                    Setting("DescripTemplate") ?? module["Template"], Setting("Keys"), Setting("Color"), Setting("UserIdField"), Setting("Filter"), Setting("TextColor"), Board.Where(additionalWhere, where), Setting("TokenDefault") == "true", Setting("AllDayField"))
            };
        }
    }
}
