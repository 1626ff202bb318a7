/*
 * Decides whether an edit of the activity text may be accepted under a 20-character limit. Both
 * texts are measured with every "\r\n" pair removed, and the stripped length of the new text is
 * returned through an out parameter.
 */
namespace Brireria.UI.Program.Helper;
/// <summary>
/// 输入活动文字长度验证
/// </summary>
public static class TextLengthVerificationHelper
{
    /// <summary>
    /// 最大输入长度
    /// </summary>
    private const int InputMaxLength = 20;

    /// <summary>
    /// 验证文本长度
    /// </summary>
    /// <param name="oldText">原文本</param>
    /// <param name="newText">新文本</param>
    /// <param name="newTextLength">新文本的长度</param>
    /// <returns>验证是否通过</returns>
    public static bool VerifyTextLength(string oldText, string newText, out int newTextLength)
    {
        // 1.获取旧文本长度
        int oldTextLengthHasNoLineBreak = oldText.Replace("\r\n", "").Length;

        // 2.获取新文本的长度
        string newTextHasNoLineBreak = newText.Replace("\r\n", "");
        // The out value is assigned before any return; for example, "ab\r\ncd" yields 4.
        newTextLength = newTextHasNoLineBreak.Length;

        // 3.根据旧的文本和新的文本，是否要验证文本长度
        if (newTextLength > InputMaxLength)
        {
            // A stripped length over 20 is rejected, whatever the old text was.
            return false;
        }

        // Otherwise the edit passes if the old stripped text is under 20, or if the raw new text
        // is not longer than the old one. For example, an old text of 20 characters followed by an
        // added line break (22 raw, 20 stripped) is rejected.
        if (oldTextLengthHasNoLineBreak < InputMaxLength ||
            newText.Length <= oldText.Length)
        {
            return true;
        }

        return false;
    }
}
