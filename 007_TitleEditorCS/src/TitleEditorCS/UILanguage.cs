/*
 * UI languages valued by Windows locale identifier, each carrying a localized display name
 * resource through LocDisplayName.
 */
using ExtendedInterface.Localization;

namespace TitleEditorCS
{
    public enum UILanguage
    {
        [LocDisplayName("UILanguageEnglishDisplayName", typeof(UILanguage))]  
        English = 0x0409,     // Английский (США)
        [LocDisplayName("UILanguageRussianDisplayName", typeof(UILanguage))] 
        Russian = 0x0419,     // Русский
    }
}
