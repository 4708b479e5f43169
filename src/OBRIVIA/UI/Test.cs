using System.Reflection;
using System.Text.Json;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>
    /// The tests registered in dbo.Tests: each one a method (TestName) of a class of the program (ClassName).
    /// </summary>
    public class Test
    {
        /// <summary>
        /// The registered tests.
        /// </summary>
        public static List<Dictionary<string, object>> GetTests() => SQLUtilities.GetRows("SELECT * FROM dbo.Tests ORDER BY TestId");

        /// <summary>
        /// Runs a registered test (by id, or by class and test name): it passes when its method returns, and not false; its message is what it returned or why it failed.
        /// </summary>
        public static object ExecuteTest(string testName, string className, int testId)
        {
            var test = SQLUtilities.GetRows("SELECT * FROM dbo.Tests WHERE TestId = @testId OR (ClassName = @className AND TestName = @testName)", parameters: new { testId, className, testName }).FirstOrDefault()
                ?? throw new LocalizedException($"Test {className}.{testName} is not registered");
            className = test["ClassName"].ToString();
            testName = test["TestName"].ToString();
            var method = typeof(Test).Assembly.GetType(className)?.GetMethod(testName, Type.EmptyTypes) ?? throw new LocalizedException($"Test {className}.{testName} not found");
            bool passed = false;
            string message;
            try
            {
                object result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
                passed = result is not false;
                message = result as string ?? (result == null ? "OK" : JsonSerializer.Serialize(result));
            }
            catch (TargetInvocationException ex)
            {
                message = ex.InnerException.Message;
            }
            return new { TestId = test["TestId"], ClassName = className, TestName = testName, Passed = passed, Message = message };
        }
    }
}
