using System.Text.Json.Nodes;
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>Documents linked to objects; a document's Token downloads its file.</summary>
    public static class DocumentManager
    {
        public class GetDocumentModel { public List<Dictionary<string, object>> Documents { get; set; } }
        public class DocumentModel { public Dictionary<string, object> Document { get; set; } }
        public class SetDocumentModel : DocumentModel { }
        public class UpdateDocumentModel : DocumentModel { }
        public class AppendToDocumentModel : DocumentModel { public bool Completed { get; set; } }
        public class RemoveDocumentModel { public bool Success { get; set; } }
        public class GetCategoriesModel { public List<Dictionary<string, object>> Categories { get; set; } }
        public class GetConfigModel : GetCategoriesModel { public bool DriveEnabled { get; set; } }
        public class GetDriveAccountModel { public string AccessToken { get; set; } public DateTime Expires { get; set; } }
        public class GetDriveTokenModel : GetDriveAccountModel { }
        public class DownloadAllDocumentsModel { public string Token { get; set; } }

        /// <summary>An object's documents (of a category, or one by its DocGuid).</summary>
        public static GetDocumentModel GetDocument(string objectId, string objectName, string docGuid, string additionalWhere, string categoryId) => new GetDocumentModel
        {
            Documents = SQLUtilities.GetRows("SELECT d.* FROM dbo.Documents d JOIN dbo.DocumentObjects o ON o.DocGuid = d.DocGuid WHERE o.ObjectName = @objectName AND o.ObjectId = @objectId"
                + " AND (COALESCE(@docGuid::varchar, '') = '' OR d.DocGuid = @docGuid) AND (COALESCE(@categoryId::varchar, '') = '' OR d.CategoryId = @categoryId)"
                + (string.IsNullOrWhiteSpace(additionalWhere) ? "" : $" AND ({additionalWhere})") + " ORDER BY d.CreatedDate, d.Name", parameters: new { objectName, objectId, docGuid, categoryId })
        };

        /// <summary>Adds a document (a file, its first part when partialUpload, or a cloud one); ignoreIfExists keeps one of that name.</summary>
        public static SetDocumentModel SetDocument(string objectName, string objectId, string documentName, string documentType, string base64, string cloudId, string cloudLink, string downloadLink,
            string docAction, bool partialUpload, bool ignoreIfExists, ConfToken token, string categoryId, string lastProcessName, string lastAfterProcessName)
        {
            EntityCollection.GetDefinition(objectName);
            documentName = FileStore.Name(documentName);
            var existing = GetDocument(objectId, objectName, null, $"d.Name = '{documentName.Replace("'", "''")}'", null).Documents.FirstOrDefault();
            if (existing != null && ignoreIfExists) return new SetDocumentModel { Document = existing };
            FileStore.RunProcess(lastProcessName, objectName, objectId);
            string docGuid = Guid.NewGuid().ToString(), fileToken = null;
            if (!Util.IsBlank(base64) || partialUpload)
            {
                string path = FileStore.PathOf("documents", $"{docGuid}_{documentName}");
                FileStore.Write(partialUpload ? path + ".part" : path, base64);
                fileToken = Download.CreateToken(path, documentName);
            }
            var row = SQLUtilities.GetRows("WITH d AS (INSERT INTO dbo.Documents (DocGuid, Name, DocumentType, CategoryId, Token, CloudId, CloudLink, DownloadLink, CreatedBy)"
                + " VALUES (@docGuid, @documentName, @documentType, NULLIF(@categoryId, ''), @fileToken, @cloudId, @cloudLink, @downloadLink, @userId) RETURNING *),"
                + " o AS (INSERT INTO dbo.DocumentObjects (DocGuid, ObjectName, ObjectId) SELECT DocGuid, @objectName, @objectId FROM d) SELECT * FROM d",
                parameters: new { docGuid, documentName, documentType, categoryId, fileToken, cloudId, cloudLink, downloadLink, token.UserSecurity.UserId, objectName, objectId }).First();
            FileStore.RunProcess(lastAfterProcessName, objectName, objectId);
            return new SetDocumentModel { Document = row };
        }

        /// <summary>Appends a part to a document's file; the last one completes it.</summary>
        public static AppendToDocumentModel AppendToDocument(string objectName, string objectId, string documentId, string base64, bool lastAppend)
        {
            var document = GetDocument(objectId, objectName, documentId ?? "-", null, null).Documents.FirstOrDefault() ?? throw new LocalizedException("Document not found");
            FileStore.Append(Download.GetDocumentFromToken(document["Token"]?.ToString())?.Path, base64, lastAppend);
            return new AppendToDocumentModel { Document = document, Completed = lastAppend };
        }

        /// <summary>Links an existing document to another object as well.</summary>
        public static void LinkDocument(string docGuid, string objectName, string objectId)
            => SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.DocumentObjects (DocGuid, ObjectName, ObjectId) VALUES (@docGuid, @objectName, @objectId) ON CONFLICT DO NOTHING", parameters: new { docGuid, objectName, objectId });

        /// <summary>Removes a document from an object; with no object left, the document and file go.</summary>
        public static RemoveDocumentModel RemoveDocument(string docGuid, string objectName, string objectId, string lastProcessName, string lastAfterProcessName)
        {
            FileStore.RunProcess(lastProcessName, objectName, objectId);
            if (SQLUtilities.ExecuteNonQuery("DELETE FROM dbo.DocumentObjects WHERE DocGuid = @docGuid AND ObjectName = @objectName AND ObjectId = @objectId", parameters: new { docGuid, objectName, objectId }) == 0)
                throw new LocalizedException("Document not found");
            foreach (var row in SQLUtilities.GetRows("DELETE FROM dbo.Documents d WHERE DocGuid = @docGuid AND NOT EXISTS (SELECT 1 FROM dbo.DocumentObjects o WHERE o.DocGuid = d.DocGuid) RETURNING Token", parameters: new { docGuid }))
                FileStore.Remove(row["Token"]?.ToString());
            FileStore.RunProcess(lastAfterProcessName, objectName, objectId);
            return new RemoveDocumentModel { Success = true };
        }

        /// <summary>Renames a document (its download too), sets its description and category.</summary>
        public static UpdateDocumentModel UpdateDocument(string docGuid, string objectName, string objectId, string name, string description, string categoryId, string lastProcessName, string lastAfterProcessName)
        {
            FileStore.RunProcess(lastProcessName, objectName, objectId);
            var row = SQLUtilities.GetRows("WITH d AS (UPDATE dbo.Documents d SET Name = COALESCE(NULLIF(@name, ''), d.Name), Descrip = @description, CategoryId = NULLIF(@categoryId, '') FROM dbo.DocumentObjects o"
                + " WHERE d.DocGuid = @docGuid AND o.DocGuid = d.DocGuid AND o.ObjectName = @objectName AND o.ObjectId = @objectId RETURNING d.*),"
                + " w AS (UPDATE dbo.Downloads SET Name = d.Name FROM d WHERE Downloads.Token = d.Token) SELECT * FROM d",
                parameters: new { docGuid, objectName, objectId, name, description, categoryId }).FirstOrDefault() ?? throw new LocalizedException("Document not found");
            FileStore.RunProcess(lastAfterProcessName, objectName, objectId);
            return new UpdateDocumentModel { Document = row };
        }

        /// <summary>An object's document categories (and every object's); mode "all": all.</summary>
        public static GetCategoriesModel GetCategories(string mode, string objectName) => new GetCategoriesModel
        {
            Categories = SQLUtilities.GetRows("SELECT * FROM dbo.DocumentCategories WHERE @mode::varchar = 'all' OR ObjectName IS NULL OR ObjectName = @objectName ORDER BY Descrip", parameters: new { mode, objectName })
        };

        /// <summary>An object's categories and whether a cloud drive is set up.</summary>
        public static GetConfigModel GetConfig(string objectName) => new GetConfigModel
        {
            Categories = GetCategories(null, objectName).Categories,
            DriveEnabled = !Util.IsBlank(Config.AppSettings["DriveTokenUrl"]?.Value)
        };

        /// <summary>Trades an authorisation code for the user's cloud-drive token and keeps it.</summary>
        public static GetDriveAccountModel GetDriveAccount(string code) => RequestToken("authorization_code", "code", code);

        /// <summary>The user's current cloud-drive token, renewed by its refresh token when expired.</summary>
        public static GetDriveTokenModel GetDriveToken()
        {
            var row = SQLUtilities.GetRows("SELECT * FROM dbo.DriveTokens WHERE UserId = @userId", parameters: new { GlobalVars.ConfToken.UserSecurity.UserId }).FirstOrDefault()
                ?? throw new LocalizedException("No drive account");
            if ((DateTime)row["Expires"] < DateTime.Now) return RequestToken("refresh_token", "refresh_token", row["RefreshToken"]?.ToString());
            return new GetDriveTokenModel { AccessToken = row["AccessToken"].ToString(), Expires = (DateTime)row["Expires"] };
        }

        /// <summary>Zips an object's document files (of a category); answers the zip's download token.</summary>
        public static DownloadAllDocumentsModel DownloadAllDocuments(string objectName, string objectId, string additionalWhere, string categoryId)
            => new DownloadAllDocumentsModel { Token = FileStore.Zip(GetDocument(objectId, objectName, null, additionalWhere, categoryId).Documents
                .Select(d => (d["Name"].ToString(), Download.GetDocumentFromToken(d["Token"]?.ToString())?.Path)).Where(f => System.IO.File.Exists(f.Path)), $"{objectName}_{objectId}.zip") };

        private static GetDriveTokenModel RequestToken(string grantType, string field, string value)
        {
            JsonNode json;
            try
            {
                json = JsonNode.Parse(new HttpClient().PostAsync(Config.AppSettings["DriveTokenUrl"]?.Value, new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = grantType, [field] = value }))
                    .Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
            }
            catch (Exception e)
            {
                throw new LocalizedException("The cloud drive refused or does not answer", inner: e);
            }
            var model = new GetDriveTokenModel { AccessToken = json["access_token"].ToString(), Expires = DateTime.Now.AddSeconds((double)json["expires_in"]) };
            SQLUtilities.ExecuteNonQuery("INSERT INTO dbo.DriveTokens VALUES (@userId, @accessToken, @refreshToken, @expires)"
                + " ON CONFLICT (UserId) DO UPDATE SET AccessToken = EXCLUDED.AccessToken, RefreshToken = COALESCE(EXCLUDED.RefreshToken, DriveTokens.RefreshToken), Expires = EXCLUDED.Expires",
                parameters: new { GlobalVars.ConfToken.UserSecurity.UserId, model.AccessToken, refreshToken = json["refresh_token"]?.ToString(), model.Expires });
            return model;
        }
    }
}
