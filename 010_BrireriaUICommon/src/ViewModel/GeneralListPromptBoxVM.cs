/*
 * Backs a prompt box that lists PromptInfo texts behind one confirm button. ConfirmCommand closes
 * the GeneralListPromptBox passed as its parameter and then runs ConfirmAction, and it can always
 * execute.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.View;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Brireria.UI.Common.ViewModel;

public class GeneralListPromptBoxVM : ViewModelBase
{
    public GeneralListPromptBoxVM(ObservableCollection<PromptInfo> promptTexts)
    {
        PromptTexts = promptTexts;
    }

    public ObservableCollection<PromptInfo> PromptTexts { get; set; }

    public string PromptConfirmText { get; set; }

    /// <summary>
    /// 一个无参数的回调
    /// </summary>
    public Action ConfirmAction { get; set; }

    /// <summary>
    /// Each read of this property builds a new command object.
    /// </summary>
    public ICommand ConfirmCommand => new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
        new Action<object>(res =>
        {
            if (res is GeneralListPromptBox generalListPromptBox) generalListPromptBox.Close();
            ConfirmAction?.Invoke();
        }), new Func<object, bool>(arg => true));
}

public class PromptInfo
{
    public string PromptText { get; set; }
}
