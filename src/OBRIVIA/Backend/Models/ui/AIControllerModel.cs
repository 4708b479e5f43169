namespace OBRIVIA.Backend.Models.ui
{
    public class AIControllerModel
    {
        public class GetChatGPTSetting { public string SettingId { get; set; } }

        public class GetSavedTabled { public string ObjectWhere { get; set; } }
    }
}
