using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    /// <summary>
    /// Kanban, scheduler, scheduler views, year view and planner over the seeded tasks (dbo.Tasks, December 2026).
    /// </summary>
    [Collection("server")]
    public class BoardsTests
    {
        private readonly ServerFixture fixture;

        public BoardsTests(ServerFixture fixture) => this.fixture = fixture;

        private static string[] Titles(JsonNode cards, string field = "title") => cards.AsArray().Select(card => card[field].ToString()).ToArray();

        [Fact]
        public void KanbanAnswersColumnsWithCardsAndOneColumnBySearchOrFilter()
        {
            var columns = fixture.Post("api/backend/Kanban/GetKanban", new { ModuleName = "TasksKanban", AdditionalWhere = "CustomerId IS NOT NULL" })["Columns"].AsArray();
            Assert.Equal(new[] { "todo", "doing", "done" }, columns.Select(column => column["Column"]["Id"].ToString()));
            Assert.Equal(new[] { "Call Acme" }, Titles(columns[0]["Cards"]));
            Assert.Equal("TaskId = '1'", columns[0]["Cards"][0]["ObjectWhere"].ToString());

            string searchId = fixture.Sql("INSERT INTO dbo.SavedFilters (ObjectName, FilterName, FilterSQL) VALUES ('Tasks', 'Globex tasks', 'CustomerId = 2') RETURNING FilterId").ToString();
            Assert.Equal(new[] { "Visit Globex" }, Titles(fixture.Post("api/backend/Kanban/GetKanbanColumn", new { ModuleName = "TasksKanban", ColumnId = "doing", searchId })));
            Assert.Empty(fixture.Post("api/backend/Kanban/GetKanbanColumn", new { ModuleName = "TasksKanban", ColumnId = "doing", filterValues = new { CustomerId = 1 } }).AsArray());
            Assert.Contains("not found", fixture.Post("api/backend/Kanban/GetKanban", new { ModuleName = "NoSuchKanban" })["Message"].ToString());
        }

        [Fact]
        public void SchedulerAnswersTemplateConfigAndEventsOfAPeriod()
        {
            Assert.Equal("{{Title}}", fixture.Post("api/backend/Scheduler/GetSchedulerTemplate", new { ModuleName = "TasksScheduler" })["Template"].ToString());
            Assert.Equal("StartDate", fixture.Post("api/backend/Scheduler/GetSchedulerConfig", new { Scheduler = "TasksScheduler" })["Settings"]["StartDate"].ToString());

            var events = fixture.Post("api/backend/Scheduler/GetSchedulerResult", new { ObjectName = "Tasks", Start = "2026-12-01", End = "2027-01-01", StartDate = "StartDate", EndDate = "EndDate",
                Duration = "30", DescripTemplate = "{{Title}}", Color = "#ff0000", AllDayField = "AllDay" }).AsArray();
            Assert.Equal(new[] { "Call Acme", "Visit Globex", "Send offer" }, Titles(events, "Html"));
            Assert.Equal("2026-12-07T11:00:00", events[0]["End"].ToString());
            Assert.Equal("2026-12-09T09:30:00", events[1]["End"].ToString());
            Assert.Equal(new[] { false, false, true }, events.Select(e => (bool)e["AllDay"]));
            Assert.Equal("#ff0000", events[2]["Color"].ToString());
            Assert.Empty(fixture.Post("api/backend/Scheduler/GetSchedulerResult", new { ObjectName = "Tasks", Start = "2030-01-01", End = "2030-02-01", StartDate = "StartDate" }).AsArray());
            Assert.Contains("start date", fixture.Post("api/backend/Scheduler/GetSchedulerResult", new { ObjectName = "Tasks", Start = "2030-01-01", End = "2030-02-01" })["Message"].ToString());
        }

        [Fact]
        public void SchedulerReadsAViewKeepsTheUsersOwnRowsAndTakesTimesApart()
        {
            string adminId = fixture.Sql("SELECT id FROM dbo.aspnetusers WHERE username = 'admin'").ToString();
            fixture.Sql($"INSERT INTO dbo.Tasks (Title, StartDate, UserId) VALUES ('Mine', '2031-03-02', '{adminId}'), ('Theirs', '2031-03-02', 'someone');"
                + "INSERT INTO dbo.ObjectViews VALUES ('Tasks', 'Timed', 'Timed', 'SELECT *, ''red'' AS Colour, StartDate::date AS Day, ''08:15''::time AS StartHour FROM dbo.Tasks')");
            var events = fixture.Post("api/backend/Scheduler/GetSchedulerResult", new { ObjectName = "Tasks", ViewName = "Timed", Start = "2031-03-01", End = "2031-04-01", StartDate = "Day",
                StartTime = "StartHour", DescripTemplate = "{{Title}}", Color = "Colour", UserIdField = "UserId", TokenDefault = true }).AsArray();
            Assert.Equal(new[] { "Mine" }, Titles(events, "Html"));
            Assert.Equal("2031-03-02T08:15:00", events[0]["Start"].ToString());
            Assert.Equal("red", events[0]["Color"].ToString());
            Assert.Equal(adminId, events[0]["UserId"].ToString());
        }

        [Fact]
        public void SchedulerViewAnswersConfigAndEventsOfTheCurrentRow()
        {
            Assert.Equal("Tasks", fixture.Post("api/backend/SchedulerView/GetSchedulerConfig", new { ModuleName = "TasksScheduler" })["ObjectName"].ToString());
            var view = fixture.Post("api/backend/SchedulerView/GetSchedulerViewConfig", new { ModuleName = "TasksScheduler", Start = "2026-12-01", End = "2027-01-01" });
            Assert.Equal(new[] { "Call Acme", "Visit Globex", "Send offer" }, Titles(view["Events"], "Html"));
            Assert.Equal("#3a87ad", view["Events"][0]["Color"].ToString());

            var own = fixture.Post("api/backend/SchedulerView/GetSchedulerViewConfig", new { ObjName = "Customer", ObjectWhere = "CustomerId = 2", ModuleName = "TasksScheduler",
                Start = "2026-12-01", End = "2027-01-01", SchedulerConfig = new { StartDate = "StartDate", Where = "CustomerId = {{CustomerId}}" } });
            Assert.Equal(new[] { "Visit Globex" }, Titles(own["Events"], "Html"));
        }

        [Fact]
        public void YearViewAnswersHolidaysComboAndFilteredEvents()
        {
            var holidays = fixture.Post("api/backend/SchedulerYear/GetSchedulerHolidays", new { ModuleName = "TasksScheduler", Init = "2026-01-01", End = "2027-01-01" }).AsArray();
            Assert.Equal(new[] { "New Year's Day", "Christmas Day" }, holidays.Select(h => h["descrip"].ToString()));
            Assert.Empty(fixture.Post("api/backend/SchedulerYear/GetSchedulerHolidays", new { ModuleName = "TasksScheduler", Init = "2029-01-01", End = "2030-01-01" }).AsArray());

            string filterId = fixture.Sql("INSERT INTO dbo.SavedFilters (ObjectName, FilterName, FilterSQL) VALUES ('Tasks', 'Acme tasks', 'CustomerId = 1') RETURNING FilterId").ToString();
            var combo = fixture.Post("api/backend/SchedulerYear/GetSchedulerCombo", new { ModuleName = "TasksScheduler" }).AsArray();
            Assert.Contains(combo, option => option["value"].ToString() == filterId && option["text"].ToString() == "Acme tasks");
            var year = fixture.Post("api/backend/SchedulerYear/GetSchedulerYearConfig", new { ModuleName = "TasksScheduler", Start = "2026-01-01", End = "2027-01-01", Filter = filterId });
            Assert.Equal(new[] { "Call Acme" }, Titles(year["Events"], "Html"));
            Assert.Empty(fixture.Post("api/backend/SchedulerYear/GetSchedulerYearConfig", new { ModuleName = "TasksScheduler", Start = "2029-01-01", End = "2030-01-01" })["Events"].AsArray());
        }

        [Fact]
        public void PlannerAnswersDaysGroupsCellsAndDraggableCards()
        {
            var planner = fixture.Post("api/backend/Planner/GetPlanner", new { ModuleName = "TasksPlanner", PlannerInitDate = "2026-12-09", PlannerInitMode = "week" });
            Assert.Equal(7, planner["Days"].AsArray().Count);
            Assert.Equal("2026-12-07T00:00:00", planner["Days"][0].ToString());
            var groups = planner["Groups"].AsArray();
            Assert.Equal(new[] { "Acme", "Globex", "Initech" }, groups.Select(g => g["Group"]["name"].ToString()));
            Assert.Equal(new[] { "Call Acme" }, Titles(groups[0]["Cells"][0]));
            Assert.Equal(new[] { "Visit Globex" }, Titles(groups[1]["Cells"][2]));
            Assert.Equal(new[] { "Plan 2027" }, Titles(planner["Draggable"]));
            Assert.Equal(31, fixture.Post("api/backend/Planner/GetPlanner", new { ModuleName = "TasksPlanner", PlannerInitDate = "2026-12-09", PlannerInitMode = "month" })["Days"].AsArray().Count);

            Assert.Equal(new[] { "Visit Globex" }, Titles(fixture.Post("api/backend/Planner/GetCellCards", new { PlannerModeId = "TasksPlanner", CellDay = "2026-12-09", CellRowId = "2" })));
            Assert.Empty(fixture.Post("api/backend/Planner/GetCellCards", new { PlannerModeId = "TasksPlanner", CellDay = "2026-12-08", CellRowId = "2" }).AsArray());
            Assert.Equal(new[] { "Plan 2027" }, Titles(fixture.Post("api/backend/Planner/GetDraggableCards", new { ModeCardId = "TasksPlanner", Defaults = new { Status = "todo" } })));
            Assert.Empty(fixture.Post("api/backend/Planner/GetDraggableCards", new { ModeCardId = "TasksPlanner", GroupFilter = "Status = 'done'" }).AsArray());

            fixture.Sql("INSERT INTO dbo.Objects VALUES ('TaskDays', 'Days', '(SELECT *, StartDate::date AS Day FROM dbo.Tasks) AS t', 'TaskId'); INSERT INTO dbo.Modules SELECT 'DaysPlanner', TypeId, 'TaskDays',"
                + " Title, SQL, Template, '{\"DateField\": \"Day\", \"GroupField\": \"CustomerId\"}' FROM dbo.Modules WHERE ModuleName = 'TasksPlanner'");
            var days = fixture.Post("api/backend/Planner/GetPlanner", new { ModuleName = "DaysPlanner", PlannerInitDate = "2026-12-09", PlannerInitMode = "week" })["Groups"];
            Assert.Equal(new[] { "Visit Globex" }, Titles(days[1]["Cells"][2]));
        }
    }
}
