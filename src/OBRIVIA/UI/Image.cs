using OBRIVIA.Utilities.General;

namespace OBRIVIA.UI
{
    /// <summary>The images of an object's form fields: files of the field that replace its current one.</summary>
    public static class Image
    {
        /// <summary>Saves an image for a property of an object's form (named name, else fileName) and removes the field's current one; answers the stored name.</summary>
        public static string SaveFile(string mode, string objectName, string propertyName, string fileName, string base64, string currentValue, object formValues, string name)
        {
            string storedName = File.SaveFile(mode, objectName, propertyName, base64, Util.IsBlank(name) ? fileName : name, formValues);
            if (!Util.IsBlank(currentValue) && currentValue.StartsWith($"{objectName}/{propertyName}/") && !currentValue.Contains(".."))
                System.IO.File.Delete(FileStore.PathOf("fields", currentValue));
            return storedName;
        }
    }
}
