/*
 * Keys for the preview's localized texts: not-found messages, button labels and AI media actions.
 */
namespace Brireria.UI.Program.Models
{
    public enum PreviewLanguageKey
    {
        FILE_NOT_FOUND,
        MEDIA_NOT_FOUND,
        PUBLISH_CENTER,
        DELETE_BUTTON_TEXT,
        UP_BUTTON_TEXT,
        DOWN_BUTTON_TEXT,
        TOP_BUTTON_TEXT,
        BOTTOM_BUTTON_TEXT,
        AI_EDIT_MEDIA,
        AI_CREATE_MEDIA
    }
}
