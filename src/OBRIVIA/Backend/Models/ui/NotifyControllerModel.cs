namespace OBRIVIA.Backend.Models.ui.NotifyControllerModel
{
    public class GetNotice { public int NoticeId { get; set; } }
    public class SetNoticeIsRead { public int NoticeId { get; set; } }
}
