// Stand-in: the AI assistant window. The assistant itself is a cloud web page that is not part of
// this source; this plain window keeps the context the program editor hands it (program, size,
// reference source, callbacks) and shows it, so the editor's open/reuse/close flow works.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Cloud.AIAgent
{
    public class AiAgentWindow : Window
    {
        private readonly TextBlock _contextText = new TextBlock { Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap };

        public AiAgentWindow()
        {
            Width = 480;
            Content = _contextText;
        }

        public AiAgentWindow(int width, int height, string? referenceSource, Action<string, string, bool> addToCanvas, string programName)
            : this()
        {
            ApplyReferenceContext(width, height, referenceSource, addToCanvas, programName);
        }

        /// <summary>Whether the AI expand ("gdown") function is offered.</summary>
        public bool ShowAIGdown { get; set; }

        /// <summary>Adds a generated medium (type, url) to the container and widget of the program.</summary>
        public Func<string, string, WidgetContainerData, WidgetData, bool, Task>? AddToCanvasCallback { get; set; }

        public Action<string, string, bool>? ReferenceAddToCanvas { get; private set; }

        public PlayListData? PlayList { get; private set; }

        public string? WidgetId { get; private set; }

        public int ReferenceWidth { get; private set; }

        public int ReferenceHeight { get; private set; }

        public string? ReferenceSource { get; private set; }

        public string? ProgramName { get; private set; }

        public void SetData(PlayListData? playList, string id)
        {
            PlayList = playList;
            WidgetId = id;
            ProgramName = playList?.Name;
            ShowContext();
        }

        public Task ApplyReferenceContextAsync(int width, int height, string? referenceSource, Action<string, string, bool> addToCanvas, string programName)
        {
            ApplyReferenceContext(width, height, referenceSource, addToCanvas, programName);
            return Task.CompletedTask;
        }

        /// <summary>Brings the reused window back to the front.</summary>
        public void ShowForReuse()
        {
            if (!IsVisible) Show();
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        }

        private void ApplyReferenceContext(int width, int height, string? referenceSource, Action<string, string, bool> addToCanvas, string programName)
        {
            ReferenceWidth = width;
            ReferenceHeight = height;
            ReferenceSource = referenceSource;
            ReferenceAddToCanvas = addToCanvas;
            ProgramName = programName;
            ShowContext();
        }

        private void ShowContext()
        {
            Title = ProgramName ?? string.Empty;
            _contextText.Text = $"{ProgramName} {ReferenceWidth}x{ReferenceHeight} {ReferenceSource ?? WidgetId}";
        }
    }
}
