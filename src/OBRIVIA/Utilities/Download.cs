using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Utilities
{
    /// <summary>A download token (dbo.Downloads): its file, name, expiry and whether the file goes after download.</summary>
    public class Download
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public bool DeleteAfterDownload { get; set; }

        /// <summary>The download of a token; null when unknown.</summary>
        public static Download GetDocumentFromToken(string token)
        {
            var row = SQLUtilities.GetRows("SELECT * FROM dbo.Downloads WHERE Token = @token", parameters: new { token }).FirstOrDefault();
            return row == null ? null : new Download { Path = row["Path"].ToString(), Name = row["Name"]?.ToString(), ExpiredDate = row["ExpiredDate"] as DateTime?, DeleteAfterDownload = (bool)row["DeleteAfterDownload"] };
        }

        /// <summary>Makes a download token for a file and answers it.</summary>
        public static string CreateToken(string path, string name, DateTime? expiredDate = null, bool deleteAfterDownload = false)
            => SQLUtilities.GetValueSQL("INSERT INTO dbo.Downloads VALUES (replace(gen_random_uuid()::text, '-', ''), @path, @name, @expiredDate, @deleteAfterDownload) RETURNING Token",
                parameters: new { path, name, expiredDate, deleteAfterDownload }).ToString();
    }
}
