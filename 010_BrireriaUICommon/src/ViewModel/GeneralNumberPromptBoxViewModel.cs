namespace Brireria.UI.Common.ViewModel;

/// <summary>
/// 数字输入型提示框（可用于输入为数字的泛用场景）
/// </summary>
public class GeneralNumberPromptBoxViewModel : GeneralPromptBoxViewModel
{
    public GeneralNumberPromptBoxViewModel() : base(null)
    {
    }

    private int _numberContext;

    /// <summary>
    /// Setting the number also writes its decimal text into TextBoxText. The box's input binds to
    /// this value, so the typed number is what the caller reads on confirm.
    /// </summary>
    public int NumberContext
    {
        set
        {
            if (SetProperty(ref _numberContext, value))
                /* 设置时将其转换为文本框中的文本 */
                TextBoxText = value.ToString();
        }
        get => _numberContext;
    }
}
