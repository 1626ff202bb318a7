/*
 * Keeps one shared undo/redo history of paired actions, with index pointing at the last applied
 * step (-1 when none). Add only records a step and drops any redo tail. Every operation refreshes
 * IsCanUndo and IsCanRedo, which raise change notifications.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Program.UndoableHelper;

public class UndoableHelper : ViewModelBase
{
    private class Step
    {
        public Action Redo { get; set; }
        public Action Undo { get; set; }
    }

    private static UndoableHelper _instance;
    public Action<bool> IsUndo = null;
    public Action<bool> IsRedo = null;

    public static UndoableHelper GetInstance()
    {
        // Created on first call; the private constructor leaves this as the only way to get an
        // instance.
        if (_instance == null) _instance = new UndoableHelper();
        return _instance;
    }

    private List<Step> _steps = new();
    private int index = -1;

    private UndoableHelper()
    {
    }

    public void Undo()
    {
        if (index > -1) _steps[index--].Undo();
        SetState();
    }

    public void Redo()
    {
        if (index < _steps.Count - 1) _steps[++index].Redo();
        SetState();
    }

    public void SetState()
    {
        IsCanRedo = _steps.Count > 0 && index < _steps.Count - 1;
        IsCanUndo = _steps.Count > 0 && index > -1;
    }

    public void Clear()
    {
        _steps.Clear();
        index = -1;
        SetState();
    }

    public void Add(Action undo, Action redo)
    {
        index++;
        // With three steps and index 0 after two undos, Add moves index to 1, removes the two
        // later steps and appends, leaving two.
        if (index < _steps.Count) _steps.RemoveRange(index, _steps.Count - index);
        _steps.Add(new Step { Undo = undo, Redo = redo });
        SetState();
    }

    private bool isCanUndo = false;

    public bool IsCanUndo
    {
        get => isCanUndo;
        set
        {
            this.isCanUndo = value;
            RaisePropertyChanged(nameof(IsCanUndo));
        }
    }

    private bool isCanRedo = false;

    public bool IsCanRedo
    {
        get => isCanRedo;
        set
        {
            this.isCanRedo = value;
            RaisePropertyChanged(nameof(IsCanRedo));
        }
    }
}
