/*
 * Exposes the edit-form services of Edit as POST endpoints routed as api/backend/Edit/{action}.
 * Each action takes one request model from EditControllerModel, unpacks its properties into
 * positional arguments for the Edit method of the same name, and serializes what comes back with
 * Json. The controller declares no fields of its own, so the actions share no state here and can
 * be called independently. Every action carries the same BlacklistCheck and Compress filters and
 * is excluded from PostSharp logging. A LocalizedException becomes a JSON error payload through
 * AjaxError.AjaxGenericException, while any other exception type leaves the action uncaught.
 */
using OBRIVIA.Backend.Models;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Exceptions;
using OBRIVIA.UI;
using Microsoft.AspNetCore.Mvc;
using PostSharp.Patterns.Diagnostics;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Controller for Edit UI operations
    /// </summary>
    [Route("api/backend/[controller]/[action]"), ApiController]
    public class EditController : FLXController
    {
        /// <summary>
        /// Gets the edit template.
        /// </summary>
        /// <param name="getEditTemplate">The get edit template.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetEditTemplate(EditControllerModel.GetEditTemplate getEditTemplate)
        {
            // Because the class is marked ApiController, the request model is bound from the body,
            // and an invalid model state is answered with a 400 before this body runs. Inside,
            // only a LocalizedException raised by the Edit call is caught; anything else
            // propagates.
            try
            {
                // Arguments reach Edit.GetEditTemplate by position: object name, where clause,
                // module, defaults, template id, then the clone flag. If neighbouring parameters
                // share a type, a swapped pair still compiles, so this order has to stay in step
                // with Edit's signature.
                return Json(Edit.GetEditTemplate(getEditTemplate.ObjectName, getEditTemplate.ObjectWhere, getEditTemplate.ModuleName, getEditTemplate.Defaults, getEditTemplate.TemplateId, getEditTemplate.Clone));
            }
            catch (LocalizedException e)
            {
                // The message, the caught exception and the current Response go to
                // AjaxError.AjaxGenericException, and its result is serialized with Json, so the
                // client receives JSON on the error path as well as on success.
                return Json(AjaxError.AjaxGenericException("Error getting edit template", e, Response));
            }
        }

        /// <summary>
        /// Gets the report params template.
        /// </summary>
        /// <param name="getReportParamsTemplate">The get report params template.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetReportParamsTemplate(EditControllerModel.GetReportParamsTemplate getReportParamsTemplate)
        {
            // Same single-call pattern as GetEditTemplate, with its own error message.
            try
            {
                // The object name, where clause and module lead as in the edit template, but the
                // fourth argument is ReportName and Defaults comes last; there is no template id
                // or clone flag.
                return Json(Edit.GetReportParamsTemplate(getReportParamsTemplate.ObjectName, getReportParamsTemplate.ObjectWhere, getReportParamsTemplate.ModuleName, getReportParamsTemplate.ReportName, getReportParamsTemplate.Defaults));
            }
            catch (LocalizedException e)
            {
                // The exception is passed along with the message rather than being rethrown, so
                // the caller sees a normal JSON response.
                return Json(AjaxError.AjaxGenericException("Error getting report params template", e, Response));
            }
        }

        /// <summary>
        /// Gets the process params template.
        /// </summary>
        /// <param name="getProcessParamsTemplate">The get process params template.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetProcessParamsTemplate(EditControllerModel.GetProcessParamsTemplate getProcessParamsTemplate)
        {
            // Mirrors GetReportParamsTemplate with a process in place of a report.
            try
            {
                // Five arguments in the same shape as the report variant, with ProcessName in
                // fourth position where that method passes ReportName.
                return Json(Edit.GetProcessParamsTemplate(getProcessParamsTemplate.ObjectName, getProcessParamsTemplate.ObjectWhere, getProcessParamsTemplate.ModuleName, getProcessParamsTemplate.ProcessName, getProcessParamsTemplate.Defaults));
            }
            catch (LocalizedException e)
            {
                // Distinct message text, which keeps process-parameter failures apart from
                // report-parameter failures.
                return Json(AjaxError.AjaxGenericException("Error getting process params template", e, Response));
            }
        }

        /// <summary>
        /// Gets the combo data.
        /// </summary>
        /// <param name="getComboData">The get combo data.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetComboData(EditControllerModel.GetComboData getComboData)
        {
            // Combo endpoints come in two families: these take a Mode and encrypted SQL, while the
            // View variants further down take a view name.
            try
            {
                // Eight values are forwarded in order: Mode, object, property, CryptedSql,
                // CryptedFilter, Value, Page and AdditionalWhere. The encrypted fields are passed
                // exactly as the client sent them; nothing in this controller reads or decrypts
                // them.
                return Json(Edit.GetComboData(getComboData.Mode, getComboData.ObjectName, getComboData.PropertyName, getComboData.CryptedSql, getComboData.CryptedFilter, getComboData.Value, getComboData.Page, getComboData.AdditionalWhere));
            }
            catch (LocalizedException e)
            {
                // The message is shared with GetComboDataView, so the text alone does not tell
                // which of the two endpoints failed.
                return Json(AjaxError.AjaxGenericException("Error getting combo data", e, Response));
            }
        }

        /// <summary>
        /// Gets the combo text.
        /// </summary>
        /// <param name="getComboText">The get combo text.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetComboText(EditControllerModel.GetComboText getComboText)
        {
            // Takes the same first eight inputs as GetComboData plus SQLValueField.
            try
            {
                // Value is converted with ToString before the call, so Edit.GetComboText always
                // receives its text form; for example a numeric 42 arrives as "42". SQLValueField
                // is appended as the ninth argument.
                return Json(Edit.GetComboText(getComboText.Mode, getComboText.ObjectName, getComboText.PropertyName, getComboText.CryptedSql, getComboText.CryptedFilter, getComboText.Value.ToString(), getComboText.Page, getComboText.AdditionalWhere, getComboText.SQLValueField));
            }
            catch (LocalizedException e)
            {
                // Error text matches GetComboTextByView's.
                return Json(AjaxError.AjaxGenericException("Error getting combo text", e, Response));
            }
        }

        /// <summary>
        /// Gets the combo text by view.
        /// </summary>
        /// <param name="getComboTextByView">The get combo text by view.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetComboTextByView(EditControllerModel.GetComboTextByView getComboTextByView)
        {
            // View-based lookup of a display text, with no Mode, encrypted SQL or paging.
            try
            {
                // Only four arguments are passed: object name, view name, the field to match on,
                // and the value to look up. Value is forwarded without conversion, unlike in
                // GetComboText.
                return Json(Edit.GetComboTextByView(getComboTextByView.ObjectName, getComboTextByView.ViewName, getComboTextByView.ValueField, getComboTextByView.Value));
            }
            catch (LocalizedException e)
            {
                // The message is the same as GetComboText's, so the text alone does not tell the
                // two lookups apart.
                return Json(AjaxError.AjaxGenericException("Error getting combo text", e, Response));
            }
        }


        /// <summary>
        /// Gets the combo data view.
        /// </summary>
        /// <param name="getComboDataView">The get combo data view.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetComboDataView(EditControllerModel.GetComboDataView getComboDataView)
        {
            // View-based paged combo data, the counterpart of GetComboData.
            try
            {
                // Ten arguments are passed. PageSize is converted to text with ToString, e.g. 25
                // becomes "25", while Page is forwarded as it stands. CnnString, SQLFilter and
                // HasSecurityObject all come from the request body and are passed through
                // unexamined.
                return Json(Edit.GetComboDataView(getComboDataView.ObjectName, getComboDataView.ViewName, getComboDataView.DisplayField, getComboDataView.Value, getComboDataView.Page, getComboDataView.PageSize.ToString(), getComboDataView.AdditionalWhere, getComboDataView.SQLFilter, getComboDataView.CnnString, getComboDataView.HasSecurityObject));
            }
            catch (LocalizedException e)
            {
                // The message is shared with GetComboData.
                return Json(AjaxError.AjaxGenericException("Error getting combo data", e, Response));
            }
        }

        /// <summary>
        /// Resizes the properties.
        /// </summary>
        /// <param name="resizeProperties">The resize properties.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult ResizeProperties(EditControllerModel.ResizeProperties resizeProperties)
        {
            // A single call with two inputs.
            try
            {
                // Mode and the Properties collection are the only inputs; whatever
                // Edit.ResizeProperties returns is serialized as is.
                return Json(Edit.ResizeProperties(resizeProperties.Mode, resizeProperties.Properties));
            }
            catch (LocalizedException e)
            {
                // Only LocalizedException is converted; other failures during resizing escape the
                // action.
                return Json(AjaxError.AjaxGenericException("Error resizing properties", e, Response));
            }
        }
        /// <summary>
        /// Creates a new separator.
        /// </summary>
        /// <param name="insertSeparator">The insert separator.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult InsertSeparator(EditControllerModel.InsertSeparator insertSeparator)
        {
            // InsertSeparator and InsertPlaceHolder take the same four inputs and differ only in
            // the Edit method they call.
            try
            {
                // Mode, new element Name, the anchor PropertyName and the Above flag are forwarded
                // unchanged. Where the separator lands relative to the anchor is decided by Edit,
                // not here.
                return Json(Edit.InsertSeparator(insertSeparator.Mode, insertSeparator.Name, insertSeparator.PropertyName, insertSeparator.Above));
            }
            catch (LocalizedException e)
            {
                // Error text names the separator so it can be told apart from placeholder
                // failures.
                return Json(AjaxError.AjaxGenericException("Error inserting separator", e, Response));
            }
        }

        /// <summary>
        /// Creates a new placeholder.
        /// </summary>
        /// <param name="insertPlaceHolder">The insert placeholder.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult InsertPlaceHolder(EditControllerModel.InsertPlaceHolder insertPlaceHolder)
        {
            // Same shape as InsertSeparator; keep the two in step if either changes.
            try
            {
                // The argument order matches InsertSeparator exactly: Mode, Name, PropertyName,
                // Above.
                return Json(Edit.InsertPlaceHolder(insertPlaceHolder.Mode, insertPlaceHolder.Name, insertPlaceHolder.PropertyName, insertPlaceHolder.Above));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to placeholders.
                return Json(AjaxError.AjaxGenericException("Error inserting place holder", e, Response));
            }
        }

        /// <summary>
        /// Gets the new properties.
        /// </summary>
        /// <param name="getNewProperties">The get new properties.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetNewProperties(EditControllerModel.GetNewProperties getNewProperties)
        {
            // A lookup keyed only by object name.
            try
            {
                // ObjectName is the sole argument to Edit.GetNewProperties.
                return Json(Edit.GetNewProperties(getNewProperties.ObjectName));
            }
            catch (LocalizedException e)
            {
                // The LocalizedException is wrapped into JSON, so the client sees an error payload
                // rather than an empty list.
                return Json(AjaxError.AjaxGenericException("Error getting new properties", e, Response));
            }
        }

        /// <summary>
        /// Adds the new fields.
        /// </summary>
        /// <param name="addNewFields">The add new fields.</param>
        /// <returns>
        /// JsonResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public JsonResult AddNewFields(EditControllerModel.AddNewFields addNewFields)
        {
            // Declared as JsonResult rather than ActionResult. Json returns a JsonResult on both
            // paths, so either declaration compiles and the output is the same.
            try
            {
                // Four values are forwarded: object name, field name, field type and table name.
                return Json(Edit.AddNewFields(addNewFields.ObjectName, addNewFields.FieldName, addNewFields.FieldType, addNewFields.TableName));
            }
            catch (LocalizedException e)
            {
                // The error result is also produced by Json, which keeps it compatible with the
                // narrower JsonResult return type.
                return Json(AjaxError.AjaxGenericException("Error adding new fields", e, Response));
            }
        }

        /// <summary>
        /// Adds the new detached property.
        /// </summary>
        /// <param name="addNewDetachedProperty">The add new detached property.</param>
        /// <returns>
        /// JsonResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public JsonResult AddNewDetachedProperty(EditControllerModel.AddNewDetachedProperty addNewDetachedProperty)
        {
            // Also declared as JsonResult.
            try
            {
                // Three values are forwarded: object name, the new property's name and its label.
                return Json(Edit.AddNewDetachedProperty(addNewDetachedProperty.ObjectName, addNewDetachedProperty.PropertyName, addNewDetachedProperty.PropertyLabel));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to a detached property.
                return Json(AjaxError.AjaxGenericException("Error adding new detached property", e, Response));
            }
        }

        /// <summary>
        /// Adds the new properties.
        /// </summary>
        /// <param name="addNewProperties">The add new properties.</param>
        /// <returns>
        /// JsonResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public JsonResult AddNewProperties(EditControllerModel.AddNewProperties addNewProperties)
        {
            // Adds a whole collection in one call, unlike AddNewDetachedProperty, which adds one
            // named property.
            try
            {
                // ObjectName and the Properties collection are passed in that order.
                return Json(Edit.AddNewProperties(addNewProperties.ObjectName,addNewProperties.Properties));
            }
            catch (LocalizedException e)
            {
                // A single LocalizedException aborts the whole call with one error payload;
                // nothing here reports success item by item.
                return Json(AjaxError.AjaxGenericException("Error adding new properties", e, Response));
            }
        }

        /// <summary>
        /// Processes all dependencies.
        /// </summary>
        /// <param name="processAllDependencies">The process all dependencies.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult ProcessAllDependencies(EditControllerModel.ProcessAllDependencies processAllDependencies)
        {
            // Evaluates dependencies across every property of one form in a single request.
            try
            {
                // The three names (object, process, report) come first, then the IsNew and IsView
                // flags, then Properties. The two booleans sit next to each other, so swapping
                // them would compile without complaint.
                return Json(Edit.ProcessAllDependencies(processAllDependencies.ObjectName, processAllDependencies.ProcessName, processAllDependencies.ReportName, processAllDependencies.IsNew, processAllDependencies.IsView, processAllDependencies.Properties));
            }
            catch (LocalizedException e)
            {
                // This message is reused by ProcessAllListDependencies.
                return Json(AjaxError.AjaxGenericException("Error processing all dependencies", e, Response));
            }
        }

        /// <summary>
        /// Processes all list dependencies.
        /// </summary>
        /// <param name="processAllListDependencies">The process all list dependencies.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult ProcessAllListDependencies(EditControllerModel.ProcessAllListDependencies processAllListDependencies)
        {
            // The list variant takes a single input.
            try
            {
                // Only ObjectRowDependency is forwarded, with no object, process or report name
                // beside it.
                return Json(Edit.ProcessAllListDependencies(processAllListDependencies.ObjectRowDependency));
            }
            catch (LocalizedException e)
            {
                // The message is the same as ProcessAllDependencies', so the text alone does not
                // show which endpoint raised it.
                return Json(AjaxError.AjaxGenericException("Error processing all dependencies", e, Response));
            }
        }
        /// <summary>
        /// Processes the dependencies.
        /// </summary>
        /// <param name="processDependencies">The process dependencies.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult ProcessDependencies(EditControllerModel.ProcessDependencies processDependencies)
        {
            // Evaluates dependencies for one named property, unlike ProcessAllDependencies.
            try
            {
                // PropertyName sits in fourth position, between the report name and Properties.
                // ValidateProperty uses the same five-argument shape.
                return Json(Edit.ProcessDependencies(processDependencies.ObjectName, processDependencies.ProcessName, processDependencies.ReportName, processDependencies.PropertyName, processDependencies.Properties));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to single-property dependency processing.
                return Json(AjaxError.AjaxGenericException("Error processing dependencies", e, Response));
            }
        }

        /// <summary>
        /// Processes the filter dependencies.
        /// </summary>
        /// <param name="processFilterDependencies">The process filter dependencies.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult ProcessFilterDependencies(EditControllerModel.ProcessFilterDependencies processFilterDependencies)
        {
            // The filter variant is keyed by a search rather than by a process or report.
            try
            {
                // SearchId leads, followed by the object name, PropertyObjectName, the property
                // name and Properties. This differs from ProcessDependencies, which has no search
                // id or property object name.
                return Json(Edit.ProcessFilterDependencies(processFilterDependencies.SearchId, processFilterDependencies.ObjectName, processFilterDependencies.PropertyObjectName, processFilterDependencies.PropertyName, processFilterDependencies.Properties));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to filter dependencies.
                return Json(AjaxError.AjaxGenericException("Error processing filter dependencies", e, Response));
            }
        }

        /// <summary>
        /// Validates the property.
        /// </summary>
        /// <param name="validateProperty">The validate property.</param>
        /// <returns>
        /// JsonResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public JsonResult ValidateProperty(EditControllerModel.ValidateProperty validateProperty)
        {
            // Declared as JsonResult, like the AddNew actions.
            try
            {
                // Takes the same five inputs, in the same order, as ProcessDependencies, so the
                // two can share a model shape.
                return Json(Edit.ValidateProperty(validateProperty.ObjectName, validateProperty.ProcessName, validateProperty.ReportName, validateProperty.PropertyName, validateProperty.Properties));
            }
            catch (LocalizedException e)
            {
                // Whatever Edit.ValidateProperty returns is sent back as is; this action adds no
                // check of its own.
                return Json(AjaxError.AjaxGenericException("Error validating property", e, Response));
            }
        }

        /// <summary>
        /// Saves the dependencies configuration.
        /// </summary>
        /// <param name="saveDependenciesConfig">The save dependencies configuration.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult SaveDependenciesConfig(EditControllerModel.SaveDependenciesConfig saveDependenciesConfig)
        {
            // The configuration counterpart of ProcessDependencies.
            try
            {
                // The first four arguments match ProcessDependencies, but the last is the
                // Dependencies definition instead of the current Properties values.
                return Json(Edit.SaveDependenciesConfig(saveDependenciesConfig.ObjectName, saveDependenciesConfig.ProcessName, saveDependenciesConfig.ReportName, saveDependenciesConfig.PropertyName, saveDependenciesConfig.Dependencies));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to saving dependency configuration.
                return Json(AjaxError.AjaxGenericException("Error saving dependencies", e, Response));
            }
        }

        /// <summary>
        /// Saves the filter dependencies configuration.
        /// </summary>
        /// <param name="saveFilterDependenciesConfig">The save filter dependencies configuration.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult SaveFilterDependenciesConfig(EditControllerModel.SaveFilterDependenciesConfig saveFilterDependenciesConfig)
        {
            // The configuration counterpart of ProcessFilterDependencies.
            try
            {
                // SearchId, ObjectName, PropertyName and Dependencies are passed. Unlike
                // ProcessFilterDependencies, there is no PropertyObjectName.
                return Json(Edit.SaveFilterDependenciesConfig(saveFilterDependenciesConfig.SearchId,saveFilterDependenciesConfig.ObjectName, saveFilterDependenciesConfig.PropertyName, saveFilterDependenciesConfig.Dependencies));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to filter dependencies.
                return Json(AjaxError.AjaxGenericException("Error saving filter dependencies", e, Response));
            }
        }

        /// <summary>
        /// Gets the edit configuration.
        /// </summary>
        /// <param name="getEditConfig">The get edit configuration.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetEditConfig(EditControllerModel.GetEditConfig getEditConfig)
        {
            // A lookup keyed by object name alone.
            try
            {
                // ObjectName is the only input to Edit.GetEditConfig.
                return Json(Edit.GetEditConfig(getEditConfig.ObjectName));
            }
            catch (LocalizedException e)
            {
                // This message is shared with GetPropertyBasicConfig.
                return Json(AjaxError.AjaxGenericException("Error getting edit configuration", e, Response));
            }
        }

        /// <summary>
        /// Gets the process params configuration.
        /// </summary>
        /// <param name="getProcessParamsConfig">The get process params configuration.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetProcessParamsConfig(EditControllerModel.GetProcessParamsConfig getProcessParamsConfig)
        {
            // A lookup keyed by process alone, with no object name.
            try
            {
                // ProcessName is the only argument to Edit.GetProcessParamsConfig.
                return Json(Edit.GetProcessParamsConfig(getProcessParamsConfig.ProcessName));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to process parameters.
                return Json(AjaxError.AjaxGenericException("Error getting process params configuration", e, Response));
            }
        }

        /// <summary>
        /// Gets the report params configuration.
        /// </summary>
        /// <param name="getReportParamsConfig">The get report parameters configuration.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetReportParamsConfig(EditControllerModel.GetReportParamsConfig getReportParamsConfig)
        {
            // A lookup keyed by report alone, with no object name.
            try
            {
                // ReportName is the only argument to Edit.GetReportParamsConfig.
                return Json(Edit.GetReportParamsConfig(getReportParamsConfig.ReportName));
            }
            catch (LocalizedException e)
            {
                // Message text is specific to report parameters.
                return Json(AjaxError.AjaxGenericException("Error getting report params configuration", e, Response));
            }
        }

        /// <summary>
        /// Gets the property basic configuration.
        /// </summary>
        /// <param name="getPropertyBasicConfig">The get property basic configuration.</param>
        /// <returns>
        /// ActionResult
        /// </returns>
        [HttpPost, BlacklistCheck, Compress]
        [Log(AttributeExclude = true)]
        public ActionResult GetPropertyBasicConfig(EditControllerModel.GetPropertyBasicConfig getPropertyBasicConfig)
        {
            // Needs both the object and the property name.
            try
            {
                // ObjectName and PropertyName are passed in that order.
                return Json(Edit.GetPropertyBasicConfig(getPropertyBasicConfig.ObjectName,getPropertyBasicConfig.PropertyName));
            }
            catch (LocalizedException e)
            {
                // The message is the same as GetEditConfig's, so the text alone does not show
                // whether the object-level or the property-level lookup failed.
                return Json(AjaxError.AjaxGenericException("Error getting edit configuration", e, Response));
            }
        }
    }
}
