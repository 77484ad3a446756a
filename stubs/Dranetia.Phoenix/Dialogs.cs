// Stand-in for the host's common dialogs (Dranetia.Phoenix.Common.Dialogs). Own code: plain WPF
// windows that show the texts; the default button closes with true, cancel with false.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dranetia.Phoenix.Common.Dialogs
{
    public class DialogButtonModel
    {
        public string Text { get; protected set; }
        public bool Result { get; protected set; }
    }

    public class DialogButtonCancel : DialogButtonModel
    {
        public DialogButtonCancel()
        {
            Text = "Cancel";
        }
    }

    public class DialogButtonDefault : DialogButtonModel
    {
        public DialogButtonDefault()
        {
            Text = "OK";
            Result = true;
        }
    }

    public class ErrorDialogViewModel
    {
        public ErrorDialogViewModel(string title, string message, string details, int width)
        {
            Title = title;
            Message = message;
            Details = details;
            Width = width;
        }

        public string Title { get; }
        public string Message { get; }
        public string Details { get; }
        public int Width { get; }
    }

    public class ConfirmationDialogViewModel
    {
        public ConfirmationDialogViewModel(string title, string message, DialogButtonModel[] buttons)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
        }

        public string Title { get; }
        public string Message { get; }
        public DialogButtonModel[] Buttons { get; }
    }

    /// <summary>A plain dialog window: texts over a row of buttons.</summary>
    public class DialogWindow : Window
    {
        protected DialogWindow(string title, int width, DialogButtonModel[] buttons, params string[] texts)
        {
            Title = title;
            Width = width;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel { Margin = new Thickness(12) };
            foreach (string text in texts.Where(t => !string.IsNullOrEmpty(t)))
            {
                panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            }
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (DialogButtonModel model in buttons)
            {
                var button = new Button { Content = model.Text, MinWidth = 70, Margin = new Thickness(4, 0, 0, 0), IsDefault = model.Result, IsCancel = !model.Result };
                button.Click += (s, e) => DialogResult = model.Result;
                row.Children.Add(button);
            }
            panel.Children.Add(row);
            Content = panel;
        }
    }

    public class ErrorDialog : DialogWindow
    {
        public ErrorDialog(ErrorDialogViewModel viewModel)
            : base(viewModel.Title, viewModel.Width, new DialogButtonModel[] { new DialogButtonDefault() }, viewModel.Message, viewModel.Details)
        {
        }
    }

    public class ConfirmationDialog : DialogWindow
    {
        public ConfirmationDialog(ConfirmationDialogViewModel viewModel)
            : base(viewModel.Title, 320, viewModel.Buttons, viewModel.Message)
        {
        }
    }
}
