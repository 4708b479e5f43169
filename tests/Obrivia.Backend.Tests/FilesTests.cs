using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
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

        private HttpResponseMessage Download(string token, object options = null)
            => fixture.Client.PostAsJsonAsync("api/backend/Download/GetDownload", options ?? new { id = token }).Result;

        private string DownloadText(string token) => Download(token).Content.ReadAsStringAsync().Result;

        private string ZipEntry(string token, string name)
        {
            using var zip = new ZipArchive(Download(token).Content.ReadAsStream());
            return new StreamReader(zip.GetEntry(name).Open()).ReadToEnd();
        }

        [Fact]
        public void FileBrowserWritesPartsInOrderListsDownloadsAndRemoves()
        {
            var target = new { ObjectName = "Customer", ObjectWhere = "CustomerId = 1", ModuleName = "Files" };
            fixture.Post("api/backend/FileBrowser/GetData", new { target.ObjectName, target.ObjectWhere, ActionType = "newfolder", NewFolderName = "docs" });
            fixture.Post("api/backend/FileBrowser/SetDocument", new { target.ObjectName, target.ObjectWhere, DocumentName = "a.txt", CurrentPath = "docs", Base64 = B64("one,"), PartialUpload = true });
            fixture.Post("api/backend/FileBrowser/AppendToDocument", new { target.ObjectName, target.ObjectWhere, DocumentName = "a.txt", CurrentPath = "docs", Base64 = B64("two,") });
            var list = fixture.Post("api/backend/FileBrowser/AppendToDocument", new { target.ObjectName, target.ObjectWhere, DocumentName = "a.txt", CurrentPath = "docs", Base64 = B64("three"), LastAppend = true });
            Assert.Equal("a.txt", list["Entries"][0]["Name"].ToString());
            string file = Path.Combine(fixture.WorkDir, "files/browser/Customer/1/docs/a.txt");
            Assert.Equal("one,two,three", File.ReadAllText(file));
            Assert.Contains("exists", fixture.Post("api/backend/FileBrowser/SetDocument", new { target.ObjectName, target.ObjectWhere, DocumentName = "a.txt", CurrentPath = "docs", Base64 = B64("x") })["Message"].ToString());
            var one = fixture.Post("api/backend/FileBrowser/GetData", new { target.ObjectName, target.ObjectWhere, ActionType = "download", SelectedEntries = new[] { "a.txt" }, Path = "docs" });
            Assert.Equal("one,two,three", DownloadText(one["DownloadLink"].ToString()));
            var all = fixture.Post("api/backend/FileBrowser/GetData", new { target.ObjectName, target.ObjectWhere, ActionType = "download", SelectedEntries = new[] { "docs" } });
            Assert.Equal("one,two,three", ZipEntry(all["DownloadLink"].ToString(), "docs/a.txt"));
            Assert.Contains("Invalid path", fixture.Post("api/backend/FileBrowser/GetData", new { target.ObjectName, target.ObjectWhere, Path = "../2" })["Message"].ToString());
            Assert.Empty(fixture.Post("api/backend/FileBrowser/GetData", new { target.ObjectName, target.ObjectWhere, ActionType = "delete", SelectedEntries = new[] { "a.txt" }, Path = "docs" })["Entries"].AsArray());
            fixture.Post("api/backend/FileBrowser/RemoveDocument", target);
            Assert.False(Directory.Exists(Path.Combine(fixture.WorkDir, "files/browser/Customer/1")));
        }

        [Fact]
        public void FileAndImageFieldsStoreTheirFiles()
        {
            string stored = fixture.Post("api/backend/File/SaveFile", new { ObjectName = "Customer", PropertyName = "Email", Name = "card.txt", Base64 = B64("card") }).ToString();
            Assert.Equal("card", File.ReadAllText(Path.Combine(fixture.WorkDir, "files/fields", stored)));
            string image = fixture.Post("api/backend/Image/SaveFile", new { ObjectName = "Customer", PropertyName = "Email", FileName = "logo.png", Base64 = Png, CurrentValue = stored }).ToString();
            Assert.EndsWith("_logo.png", image);
            Assert.True(File.Exists(Path.Combine(fixture.WorkDir, "files/fields", image)));
            Assert.False(File.Exists(Path.Combine(fixture.WorkDir, "files/fields", stored)));
            Assert.Contains("not found", fixture.Post("api/backend/File/SaveFile", new { ObjectName = "Customer", PropertyName = "Nope", Name = "a.txt", Base64 = B64("a") })["Message"].ToString());
        }

        [Fact]
        public void ImagesAreAddedListedUpdatedZippedAndRemoved()
        {
            var image = new { ObjectName = "Customer", ObjectId = "1", Name = "front.png", Base64 = Png, imageClassId = "product" };
            var row = fixture.Post("api/backend/ImageManager/SetImage", image);
            fixture.Post("api/backend/ImageManager/SetImage", new { image.ObjectName, image.ObjectId, image.Name, Base64 = B64("other"), IgnoreIfExists = true });
            var thumbnail = Download(row["token"].ToString(), new { id = row["token"].ToString(), onZoom = true, size = "1x1" }).Content.ReadAsByteArrayAsync().Result;
            Assert.Equal(Convert.FromBase64String(Png).Take(8), thumbnail.Take(8));
            Assert.Equal(Convert.FromBase64String(Png), Download(row["token"].ToString()).Content.ReadAsByteArrayAsync().Result);
            fixture.Post("api/backend/ImageManager/SetImage", new { image.ObjectName, image.ObjectId, Name = "back.txt", Base64 = B64("back") });
            int id = (int)row["imageid"];
            Assert.True((bool)fixture.Post("api/backend/ImageManager/UpdateImage", new { ImageId = id, MainImage = true, OrderNumber = 2, image.ObjectName })["mainimage"]);
            var images = fixture.Post("api/backend/ImageManager/GetImages", new { image.ObjectName, image.ObjectId }).AsArray();
            Assert.Equal(new[] { "front.png", "back.txt" }, images.Select(i => i["name"].ToString()));
            Assert.Single(fixture.Post("api/backend/ImageManager/GetImages", new { image.ObjectName, image.ObjectId, imageClassId = "product" }).AsArray());
            Assert.Equal(2, fixture.Post("api/backend/ImageManager/GetClassification").AsArray().Count);
            string zip = fixture.Post("api/backend/ImageManager/DownloadAllImages", new { image.ObjectName, image.ObjectId }).ToString();
            Assert.Equal("back", ZipEntry(zip, "back.txt"));
            Assert.True((bool)fixture.Post("api/backend/ImageManager/RemoveImage", new { ImageId = id, image.ObjectName }));
            Assert.False(File.Exists(Path.Combine(fixture.WorkDir, "files/images/Customer/1/front.png")));
            Assert.Equal(1, (int)fixture.Post("api/backend/ImageManager/RemoveAllImages", new { image.ObjectName, image.ObjectId }));
            fixture.Post("api/backend/ImageRecognitionManager/SetImage", new { image.ObjectName, ObjectId = "2", image.Name, image.Base64 });
            Assert.Single(fixture.Post("api/backend/ImageRecognitionManager/GetImages", new { image.ObjectName, ObjectId = "2" }).AsArray());
            Assert.Empty(fixture.Post("api/backend/ImageManager/GetImages", new { image.ObjectName, ObjectId = "2" }).AsArray());
        }

        [Fact]
        public void DocumentsAreAddedInPartsLinkedUpdatedZippedAndRemoved()
        {
            var doc = fixture.Post("api/backend/DocumentManager/SetDocument", new { ObjectName = "Customer", ObjectId = "3", DocumentName = "c.txt", Base64 = B64("ab"), PartialUpload = true, CategoryId = "contract" })["Document"];
            string guid = doc["docguid"].ToString();
            fixture.Post("api/backend/DocumentManager/AppendToDocument", new { ObjectName = "Customer", ObjectId = "3", DocumentId = guid, Base64 = B64("cd"), LastAppend = true });
            Assert.Equal(guid, fixture.Post("api/backend/DocumentManager/SetDocument", new { ObjectName = "Customer", ObjectId = "3", DocumentName = "c.txt", Base64 = B64("x"), IgnoreIfExists = true })["Document"]["docguid"].ToString());
            Assert.Equal("abcd", DownloadText(doc["token"].ToString()));
            fixture.Post("api/backend/DocumentManager/LinkDocument", new { DocGuid = guid, ObjectName = "Customer", ObjectId = "2" });
            fixture.Post("api/backend/DocumentManager/UpdateDocument", new { DocGuid = guid, ObjectName = "Customer", ObjectId = "2", Name = "contract.txt", Description = "Signed", CategoryId = "contract" });
            var listed = fixture.Post("api/backend/DocumentManager/GetDocument", new { ObjectName = "Customer", ObjectId = "3", CategoryId = "contract" })["Documents"].AsArray();
            Assert.Equal("contract.txt", Assert.Single(listed)["name"].ToString());
            Assert.Equal("abcd", ZipEntry(fixture.Post("api/backend/DocumentManager/DownloadAllDocuments", new { ObjectName = "Customer", ObjectId = "2" })["Token"].ToString(), "contract.txt"));
            Assert.Equal(2, fixture.Post("api/backend/DocumentManager/GetConfig", new { ObjectName = "Customer" })["Categories"].AsArray().Count);
            Assert.Single(fixture.Post("api/backend/DocumentManager/GetCategories", new { ObjectName = "Other" })["Categories"].AsArray());
            fixture.Post("api/backend/DocumentManager/RemoveDocument", new { DocGuid = guid, ObjectName = "Customer", ObjectId = "3" });
            Assert.Equal("abcd", DownloadText(doc["token"].ToString()));
            fixture.Post("api/backend/DocumentManager/RemoveDocument", new { DocGuid = guid, ObjectName = "Customer", ObjectId = "2" });
            Assert.Equal(HttpStatusCode.NotFound, Download(doc["token"].ToString()).StatusCode);
        }

        [Fact]
        public void DriveAccountTradesACodeAndRenewsTheToken()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var endpoint = Process.Start("dotnet", $"{Path.Combine(ServerFixture.Root, "stubs/TokenEndpoint/bin/Debug/net10.0/TokenEndpoint.dll")} --urls http://127.0.0.1:{port}");
            try
            {
                fixture.Sql($"UPDATE dbo.Settings SET SettingValue = 'http://127.0.0.1:{port}/token' WHERE SettingName = 'DriveTokenUrl'");
                JsonNode account = null;
                for (int i = 0; i < 40 && account?["AccessToken"] == null; i++, Thread.Sleep(250))
                    account = fixture.Post("api/backend/DocumentManager/GetDriveAccount", new { Code = "code-1" });
                Assert.Equal(account["AccessToken"].ToString(), fixture.Post("api/backend/DocumentManager/GetDriveToken")["AccessToken"].ToString());
                fixture.Sql("UPDATE dbo.DriveTokens SET Expires = now() - interval '1 day'");
                Assert.NotEqual(account["AccessToken"].ToString(), fixture.Post("api/backend/DocumentManager/GetDriveToken")["AccessToken"].ToString());
            }
            finally
            {
                endpoint.Kill(true);
            }
        }

        [Fact]
        public void UploadTakesAllowedExtensionsOnly()
        {
            Assert.Equal("uploads", fixture.Post("api/backend/Upload/GetConfig", new { ModuleName = "CustomerUploads" })["Folder"].ToString());
            fixture.Post("api/backend/Upload/Upload", new { Path = "uploads", Name = "notes.txt", Base64 = B64("notes") });
            Assert.Equal("notes", File.ReadAllText(Path.Combine(fixture.WorkDir, "files/uploads/notes.txt")));
            Assert.Contains("not allowed", fixture.Post("api/backend/Upload/Upload", new { Path = "uploads", Name = "run.exe", Base64 = B64("x") })["Message"].ToString());
        }

        [Fact]
        public void DownloadRefusesExpiredLinksGuestsAndDeletesAfterDownload()
        {
            string dir = Directory.CreateDirectory(Path.Combine(fixture.WorkDir, "files/downloads")).FullName;
            File.WriteAllText(Path.Combine(dir, "once.txt"), "once");
            File.WriteAllText(Path.Combine(dir, "old.txt"), "old");
            fixture.Sql($"INSERT INTO dbo.Downloads VALUES ('once', '{dir}/once.txt', 'once.txt', NULL, true), ('old', '{dir}/old.txt', 'old.txt', now() - interval '1 day', false)");
            Assert.Equal(HttpStatusCode.Unauthorized, new HttpClient().PostAsJsonAsync(fixture.BaseUrl + "/api/backend/Download/GetDownload", new { id = "once" }).Result.StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, Download("old").StatusCode);
            var response = Download("once");
            Assert.Equal("once.txt", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("once", response.Content.ReadAsStringAsync().Result);
            Assert.False(File.Exists(Path.Combine(dir, "once.txt")));
        }
    }
}
