using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Obrivia.Backend.Tests
{
    [Collection("server")]
    public class FilesTests
    {
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4z8AARAwQCgAf7gP9i18U1AAAAABJRU5ErkJggg==";
        private readonly ServerFixture fixture;

        public FilesTests(ServerFixture fixture) => this.fixture = fixture;

        private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private JsonNode Post(string action, object body = null) => fixture.Post("api/backend/" + action, body);

        private string Disk(string path) => File.ReadAllText(Path.Combine(fixture.WorkDir, "files", path));

        private HttpResponseMessage Download(string token, object options = null)
            => fixture.Client.PostAsJsonAsync("api/backend/Download/GetDownload", options ?? new { id = token }).Result;

        private string ZipEntry(string token, string name) => new StreamReader(new ZipArchive(Download(token).Content.ReadAsStream()).GetEntry(name).Open()).ReadToEnd();

        private JsonNode Browse(string action, string name = null, string path = null, string base64 = null, string type = null, string entry = null, bool last = false)
            => Post("FileBrowser/" + action, new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", DocumentName = name, NewFolderName = name, CurrentPath = path, Path = path, Base64 = base64,
                ActionType = type, SelectedEntries = new[] { entry }, PartialUpload = true, LastAppend = last });

        [Fact]
        public void FileBrowserWritesPartsInOrderListsDownloadsAndRemoves()
        {
            Browse("GetData", "docs", type: "newfolder");
            Browse("SetDocument", "a.txt", "docs", B64("one,"));
            Assert.Equal("a.txt", Browse("AppendToDocument", "a.txt", "docs", B64("two"), last: true)["Entries"][0]["Name"].ToString());
            Assert.Equal("one,two", ZipEntry(Browse("GetData", type: "download", entry: "docs")["DownloadLink"].ToString(), "docs/a.txt"));
            Assert.Contains("Invalid path", Browse("GetData", path: "../2")["Message"].ToString());
            Assert.Empty(Browse("GetData", path: "docs", type: "delete", entry: "a.txt")["Entries"].AsArray());
            Browse("RemoveDocument");
            Assert.False(Directory.Exists(Path.Combine(fixture.WorkDir, "files/browser/Customer/1")));
        }

        [Fact]
        public void FileAndImageFieldsStoreTheirFiles()
        {
            string stored = Post("File/SaveFile", new { ObjectName = "Customer", PropertyName = "Email", Name = "card.txt", Base64 = B64("card") }).ToString();
            Assert.Equal("card", Disk("fields/" + stored));
            string image = Post("Image/SaveFile", new { ObjectName = "Customer", PropertyName = "Email", FileName = "logo.png", Base64 = Png, CurrentValue = stored }).ToString();
            Assert.EndsWith("_logo.png", image);
            Assert.False(File.Exists(Path.Combine(fixture.WorkDir, "files/fields", stored)));
        }

        private JsonNode Img(string action, string name = null, string base64 = null, int? id = null, string classId = null, bool ignore = false)
            => Post(action.Contains('/') ? action : "ImageManager/" + action, new { ObjectName = "Customer", ObjectId = 1, Name = name, Base64 = base64, ImageId = id,
                imageClassId = classId, IgnoreIfExists = ignore, MainImage = true });

        [Fact]
        public void ImagesAreAddedListedUpdatedZippedAndRemoved()
        {
            var row = Img("SetImage", "front.png", Png, classId: "product");
            Img("SetImage", "front.png", B64("other"), ignore: true);
            string token = row["token"].ToString();
            Assert.Equal(Convert.FromBase64String(Png), Download(token).Content.ReadAsByteArrayAsync().Result);
            var thumbnail = Download(token, new { id = token, onZoom = true, size = "1x1" }).Content.ReadAsByteArrayAsync().Result;
            Assert.Equal((1, 1), (thumbnail[19], thumbnail[23]));
            Img("SetImage", "back.txt", B64("back"));
            Img("UpdateImage", id: (int)row["imageid"]);
            Assert.Equal(new[] { "front.png", "back.txt" }, Img("GetImages").AsArray().Select(i => i["name"].ToString()));
            Assert.Single(Img("GetImages", classId: "product").AsArray());
            Assert.Equal(2, Img("GetClassification").AsArray().Count);
            Assert.Equal("back", ZipEntry(Img("DownloadAllImages").ToString(), "back.txt"));
            Img("RemoveImage", id: (int)row["imageid"]);
            Assert.Equal(1, (int)Img("RemoveAllImages"));
            Img("ImageRecognitionManager/SetImage", "face.png", Png);
            Assert.Single(Img("ImageRecognitionManager/GetImages").AsArray());
        }

        private JsonNode Doc(string action, string objectId, string name = null, string base64 = null, string guid = null, string category = null, bool ignore = false)
            => Post("DocumentManager/" + action, new { ObjectName = "Customer", ObjectId = objectId, DocumentName = name, Name = name, Base64 = base64, DocGuid = guid, DocumentId = guid,
                CategoryId = category, IgnoreIfExists = ignore, PartialUpload = true, LastAppend = true });

        [Fact]
        public void DocumentsAreAddedInPartsLinkedUpdatedZippedAndRemoved()
        {
            var doc = Doc("SetDocument", "3", "c.txt", B64("ab"))["Document"];
            string guid = doc["docguid"].ToString(), token = doc["token"].ToString();
            Doc("AppendToDocument", "3", base64: B64("cd"), guid: guid);
            Assert.Equal(guid, Doc("SetDocument", "3", "c.txt", B64("x"), ignore: true)["Document"]["docguid"].ToString());
            Assert.Equal("abcd", Download(token).Content.ReadAsStringAsync().Result);
            Doc("LinkDocument", "2", guid: guid);
            Doc("UpdateDocument", "2", "deal.txt", guid: guid, category: "contract");
            Assert.Equal("deal.txt", Assert.Single(Doc("GetDocument", "3", category: "contract")["Documents"].AsArray())["name"].ToString());
            Assert.Equal("abcd", ZipEntry(Doc("DownloadAllDocuments", "2")["Token"].ToString(), "deal.txt"));
            Assert.Equal(2, Doc("GetConfig", "2")["Categories"].AsArray().Count);
            Doc("RemoveDocument", "3", guid: guid);
            Doc("RemoveDocument", "2", guid: guid);
            Assert.Equal(HttpStatusCode.NotFound, Download(token).StatusCode);
        }

        [Fact]
        public void DriveAccountTradesACodeAndRenewsTheToken()
        {
            var (endpoint, url) = ServerFixture.StartStandIn("TokenEndpoint");
            try
            {
                fixture.Sql($"UPDATE dbo.Settings SET SettingValue = '{url}/token' WHERE SettingName = 'DriveTokenUrl'");
                var account = Post("DocumentManager/GetDriveAccount", new { Code = "code-1" });
                Assert.Equal(account["AccessToken"].ToString(), Post("DocumentManager/GetDriveToken")["AccessToken"].ToString());
                fixture.Sql("UPDATE dbo.DriveTokens SET Expires = now() - interval '1 day'");
                Assert.NotEqual(account["AccessToken"].ToString(), Post("DocumentManager/GetDriveToken")["AccessToken"].ToString());
            }
            finally
            {
                endpoint.Kill(true);
            }
        }

        [Fact]
        public void UploadTakesAllowedExtensionsOnly()
        {
            Assert.Equal("uploads", Post("Upload/GetConfig", new { ModuleName = "CustomerUploads" })["Folder"].ToString());
            Post("Upload/Upload", new { Path = "uploads", Name = "notes.txt", Base64 = B64("notes") });
            Assert.Equal("notes", Disk("uploads/notes.txt"));
            Assert.Contains("not allowed", Post("Upload/Upload", new { Path = "uploads", Name = "run.exe", Base64 = B64("x") })["Message"].ToString());
        }

        [Fact]
        public void DownloadRefusesExpiredLinksAndGuestsAndDeletesAfterDownload()
        {
            string dir = fixture.WorkDir;
            File.WriteAllText(dir + "/once.txt", "once");
            fixture.Sql($"INSERT INTO dbo.Downloads VALUES ('once', '{dir}/once.txt', 'once.txt', NULL, true), ('old', '{dir}/once.txt', 'old.txt', now() - interval '1 day', false), ('guest', '{dir}/once.txt', 'guest.txt', NULL, false)");
            HttpResponseMessage Guest() => new HttpClient().PostAsJsonAsync(fixture.BaseUrl + "/api/backend/Download/GetDownload", new { id = "guest" }).Result;
            Assert.Equal(HttpStatusCode.Unauthorized, Guest().StatusCode);
            fixture.Sql("INSERT INTO dbo.Settings VALUES ('AllowGuest', 'true')");
            var guest = Guest();
            fixture.Sql("DELETE FROM dbo.Settings WHERE SettingName = 'AllowGuest'");
            Assert.Equal("once", guest.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.InternalServerError, Download("old").StatusCode);
            var response = Download("once");
            Assert.Equal("once.txt", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("once", response.Content.ReadAsStringAsync().Result);
            Assert.False(File.Exists(dir + "/once.txt"));
        }
    }
}
