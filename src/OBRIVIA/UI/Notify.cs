using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.UI
{
    /// <summary>The current user's notices (dbo.Notices).</summary>
    public static class Notify
    {
        /// <summary>One notice of the current user.</summary>
        public static Dictionary<string, object> GetNotice(int noticeId)
            => SQLUtilities.GetRows("SELECT * FROM dbo.Notices WHERE NoticeId = @noticeId AND UserId = @userId", parameters: new { noticeId, userId = UserId })
                .FirstOrDefault() ?? throw new LocalizedException($"Notice {noticeId} not found");

        /// <summary>Marks a notice of the current user read; answers the new badge value.</summary>
        public static long SetNoticeIsRead(int noticeId)
        {
            if (SQLUtilities.ExecuteNonQuery("UPDATE dbo.Notices SET IsRead = 1 WHERE NoticeId = @noticeId AND UserId = @userId", parameters: new { noticeId, userId = UserId }) == 0)
                throw new LocalizedException($"Notice {noticeId} not found");
            return GetBadgeValue();
        }

        /// <summary>The current user's unread notices.</summary>
        public static long GetBadgeValue()
            => (long)SQLUtilities.GetValueSQL("SELECT COUNT(*) FROM dbo.Notices WHERE UserId = @userId AND IsRead = 0", parameters: new { userId = UserId });

        private static string UserId => GlobalVars.ConfToken.UserSecurity.UserId ?? "";
    }
}
