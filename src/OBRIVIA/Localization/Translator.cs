using OBRIVIA.Utilities.SQL;
using OBRIVIA.Web;

namespace OBRIVIA.Localization
{
    /// <summary>
    /// Texts in the current user's language, from dbo.Translations.
    /// </summary>
    public class Translator
    {
        public string Translate(string text)
        {
            try
            {
                return SQLUtilities.GetValueSQL("SELECT Translation FROM dbo.Translations WHERE CultureId = @culture AND Text = @text",
                    parameters: new { culture = GlobalVars.ConfToken.UserSecurity.CultureId ?? "", text = text ?? "" })?.ToString() ?? text;
            }
            catch (Exception)
            {
                return text;
            }
        }
    }
}
