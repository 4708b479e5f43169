/*
 * A base controller whose Json override serializes with System.Text.Json, including public fields
 * and adding CustomJsonConverter, so Json(...) calls from derived controllers use these settings.
 */
using OBRIVIA.Backend.Implementations;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OBRIVIA.Backend.Controllers
{
    public class FLXController : Controller
    {
        public override JsonResult Json(object data)
        {
            var options = new JsonSerializerOptions
            {
                IncludeFields = true
            };
            options.Converters.Add(new CustomJsonConverter());
            return new JsonResult(data, options);
        }

    }
}
