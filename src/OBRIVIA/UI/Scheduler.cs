using System.Collections.Generic;
using System.Text.Json.Nodes;
using OBRIVIA.Exceptions;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>
    /// Scheduler modules and the events of an object's rows between two dates.
    /// </summary>
    public static class Scheduler
    {
        /// <summary>
        /// A scheduler module's title and event template.
        /// </summary>
        public static object GetSchedulerTemplate(string moduleName)
        {
            var module = new Module(moduleName);
            return new { Title = module["Title"], Template = module["Template"] };
        }

        /// <summary>
        /// A scheduler module's configuration: its object and its settings (the fields of its events, named as GetSchedulerResult's arguments, and Where).
        /// </summary>
        public static object GetSchedulerConfig(string scheduler)
        {
            var module = new Module(scheduler);
            return new { ModuleName = scheduler, ObjectName = module["ObjectName"], Title = module["Title"], Settings = module.Settings };
        }

        /// <summary>
        /// The events of an object (or its view) in the period [start, end): the field arguments name the row's fields; color, text color and duration (minutes)
        /// may be a field or a value; with tokenDefault only the user's own rows (by userIdField).
        /// </summary>
        public static List<Dictionary<string, object>> GetSchedulerResult(string objectName, string viewName, DateTime start, DateTime end, string startDate, string endDate, string startTime, string endTime,
            string duration, string descripTemplate, string keys, string color, string userIdField, string filter, string textColor, string additionalWhere, bool tokenDefault, string allDayField)
        {
            if (string.IsNullOrWhiteSpace(startDate)) throw new LocalizedException("The scheduler needs its start date field");
            string user = tokenDefault ? Module.FilterWhere(null, new JsonObject { [userIdField ?? ""] = GlobalVars.ConfToken.UserSecurity.UserId }) : null;
            var rows = Board.Rows(objectName, viewName, startDate, Board.Overlaps(startDate, endDate, start, end), filter, additionalWhere, user);
            object Value(Dictionary<string, object> row, string name) => string.IsNullOrEmpty(name) ? null : row.TryGetValue(name, out var value) ? value : name;
            DateTime At(Dictionary<string, object> row, string date, string time)
                => Convert.ToDateTime(row[date]).Date + (Value(row, time) is object t ? TimeSpan.Parse(t.ToString()) : Convert.ToDateTime(row[date]).TimeOfDay);
            return Board.Cards(rows, objectName, descripTemplate, keys).Select(row =>
            {
                DateTime from = At(row, startDate, startTime);
                var item = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Start"] = from,
                    ["End"] = Value(row, endDate) != null ? At(row, endDate, endTime) : from.AddMinutes(Convert.ToDouble(Value(row, duration) ?? 0)),
                    ["AllDay"] = Value(row, allDayField) is object allDay && Convert.ToBoolean(allDay),
                    ["Color"] = Value(row, color),
                    ["TextColor"] = Value(row, textColor),
                    ["UserId"] = Value(row, userIdField)
                };
                foreach (var pair in row) item.TryAdd(pair.Key, pair.Value);
                return item;
            }).ToList();
        }
    }
}
