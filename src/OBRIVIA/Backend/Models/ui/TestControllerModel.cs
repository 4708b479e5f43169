namespace OBRIVIA.Backend.Models.ui
{
    public class TestControllerModel
    {
        public class ExecuteTest { public int TestId { get; set; } public string ClassName { get; set; } public string TestName { get; set; } }
    }
}
