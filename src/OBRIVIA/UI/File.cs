using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.UI
{
    /// <summary>The files of an object's form fields, under the files folder's "fields" folder.</summary>
    public static class File
    {
        /// <summary>Saves a file for a property of an object's form; answers the stored name (ObjectName/PropertyName/unique_name) to put in the field.</summary>
        public static string SaveFile(string mode, string objectName, string propertyName, string base64, string name, object formValues)
        {
            if (SQLUtilities.GetValueSQL("SELECT 1 FROM dbo.ObjectProperties WHERE ObjectName = @objectName AND PropertyName = @propertyName", parameters: new { objectName, propertyName }) == null)
                throw new LocalizedException($"Property {objectName}.{propertyName} not found");
            string storedName = $"{objectName}/{propertyName}/{Guid.NewGuid():N}_{FileStore.Name(name)}";
            FileStore.Write(FileStore.PathOf("fields", storedName), base64);
            return storedName;
        }
    }
}
