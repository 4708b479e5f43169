/*
 * Offers two POST endpoints over the UI test runner. One lists the available tests. The other runs
 * a single test picked by test name, class name and test id. Both return the runner's result as
 * JSON and turn a localized failure into a JSON error.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
namespace OBRIVIA.Backend.Controllers.ui
{
    [Route("api/backend/[controller]/[action]")]
    [ApiController]

    public class TestController : FLXController
    {
        /// <summary>
        /// Executes test.
        /// </summary>
        /// <param name="executeTest">Params.</param>
        /// <returns>Test info</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult ExecuteTest(TestControllerModel.ExecuteTest executeTest)
        {
            try
            {
                // The three identifiers are forwarded exactly as received, and this action does no
                // lookup or check of them before the call.
                return Json(OBRIVIA.UI.Test.ExecuteTest(executeTest.TestName, executeTest.ClassName, executeTest.TestId));
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error executing test", ex, this.Response));
            }
        }

        /// <summary>
        /// Gets tests.
        /// </summary>
        /// <returns>List of tests</returns>
        [BlacklistCheck]
        [Compress]
        [HttpPost]
        public ActionResult GetTests()
        {
            // GetTests takes no arguments yet is bound to POST, so a GET to
            // api/backend/Test/GetTests does not reach this action.
            try
            {
                return Json(OBRIVIA.UI.Test.GetTests());
            }
            catch (OBRIVIA.Exceptions.LocalizedException ex)
            {
                return Json(AjaxError.AjaxGenericException("Error getting tests", ex, this.Response));
            }
        }
    }
}
