using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>An object's images (dbo.Images, set 'images'); a row's Token downloads its file.</summary>
    public static class ImageManager
    {
        /// <summary>An object's images (one, or of a classification), main image first.</summary>
        public static List<Dictionary<string, object>> GetImages(string objectId, string objectName, int? imageId, string additionalWhere, string imageClassId, string imageSet = "images")
            => SQLUtilities.GetRows("SELECT * FROM dbo.Images WHERE ImageSet = @imageSet AND ObjectName = @objectName AND ObjectId = @objectId AND (@imageId::int IS NULL OR ImageId = @imageId)"
                + " AND (COALESCE(@imageClassId::varchar, '') = '' OR ImageClassId = @imageClassId)" + (string.IsNullOrWhiteSpace(additionalWhere) ? "" : $" AND ({additionalWhere})")
                + " ORDER BY MainImage DESC, OrderNumber, ImageId", parameters: new { imageSet, objectName, objectId, imageId, imageClassId });

        /// <summary>Adds or replaces an image by name (ignoreIfExists keeps one); answers its row.</summary>
        public static Dictionary<string, object> SetImage(string objectName, string objectId, string name, string base64, bool ignoreIfExists, ConfToken token, string imageClassId, string descrip,
            string lastProcessName, string lastAfterProcessName, string imageSet = "images")
        {
            EntityCollection.GetDefinition(objectName);
            name = FileStore.Name(name);
            var row = GetImages(objectId, objectName, null, $"Name = '{name.Replace("'", "''")}'", null, imageSet).FirstOrDefault();
            if (row != null && ignoreIfExists) return row;
            FileStore.RunProcess(lastProcessName, objectName, objectId);
            string path = FileStore.PathOf(imageSet, objectName, objectId, name);
            FileStore.Write(path, base64);
            row ??= SQLUtilities.GetRows("INSERT INTO dbo.Images (ImageSet, ObjectName, ObjectId, Name, Descrip, ImageClassId, Token, CreatedBy) VALUES (@imageSet, @objectName, @objectId, @name, @descrip, NULLIF(@imageClassId, ''), @fileToken, @userId) RETURNING *",
                parameters: new { imageSet, objectName, objectId, name, descrip, imageClassId, fileToken = Download.CreateToken(path, name), token.UserSecurity.UserId }).First();
            FileStore.RunProcess(lastAfterProcessName, objectName, objectId);
            return row;
        }

        /// <summary>Removes an image and its file.</summary>
        public static bool RemoveImage(int imageId, string objectName, string lastProcessName, string lastAfterProcessName, string imageSet = "images")
        {
            var row = SQLUtilities.GetRows("SELECT * FROM dbo.Images WHERE ImageId = @imageId AND ObjectName = @objectName AND ImageSet = @imageSet", parameters: new { imageId, objectName, imageSet }).FirstOrDefault()
                ?? throw new LocalizedException("Image not found");
            FileStore.RunProcess(lastProcessName, objectName, row["ObjectId"].ToString());
            Remove(row);
            FileStore.RunProcess(lastAfterProcessName, objectName, row["ObjectId"].ToString());
            return true;
        }

        /// <summary>Sets an image's order and whether it is the main one (only one is); answers its row.</summary>
        public static Dictionary<string, object> UpdateImage(int imageId, bool mainImage, int orderNumber, string objectName, string imageSet = "images")
            => SQLUtilities.GetRows("WITH others AS (UPDATE dbo.Images o SET MainImage = false FROM dbo.Images i WHERE @mainImage AND i.ImageId = @imageId AND o.ImageId <> i.ImageId"
                + " AND o.ImageSet = i.ImageSet AND o.ObjectName = i.ObjectName AND o.ObjectId = i.ObjectId)"
                + " UPDATE dbo.Images SET MainImage = @mainImage, OrderNumber = @orderNumber WHERE ImageId = @imageId AND ObjectName = @objectName AND ImageSet = @imageSet RETURNING *",
                parameters: new { imageId, mainImage, orderNumber, objectName, imageSet }).FirstOrDefault() ?? throw new LocalizedException("Image not found");

        /// <summary>The image classifications.</summary>
        public static List<Dictionary<string, object>> GetClassification() => SQLUtilities.GetRows("SELECT * FROM dbo.ImageClassifications ORDER BY Descrip");

        /// <summary>Removes an object's images (of a classification) and their files; answers how many.</summary>
        public static int RemoveAllImages(string objectName, string objectId, string additionalWhere, string imageClassId, string imageSet = "images")
        {
            var rows = GetImages(objectId, objectName, null, additionalWhere, imageClassId, imageSet);
            rows.ForEach(Remove);
            return rows.Count;
        }

        /// <summary>Zips an object's images (of a classification); answers the zip's download token.</summary>
        public static string DownloadAllImages(string objectName, string objectId, string additionalWhere, string imageClassId, string imageSet = "images")
            => FileStore.Zip(GetImages(objectId, objectName, null, additionalWhere, imageClassId, imageSet).Select(r => (r["Name"].ToString(), FileStore.PathOf(imageSet, objectName, objectId, r["Name"].ToString()))),
                $"{objectName}_{objectId}.zip");

        private static void Remove(Dictionary<string, object> row)
        {
            FileStore.Remove(row["Token"]?.ToString());
            SQLUtilities.ExecuteNonQuery("DELETE FROM dbo.Images WHERE ImageId = @imageId", parameters: new { imageId = row["ImageId"] });
        }
    }
}
