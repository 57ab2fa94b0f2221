namespace Midarel.A2A.Infrastructure.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;

    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
    using Microsoft.Win32;

    /// <summary>
    /// Shows a message box for an interaction request; OK or Yes confirms.
    /// </summary>
    public class MessageBoxAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MessageBoxAction), new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonProperty =
            DependencyProperty.Register("Button", typeof(MessageBoxButton), typeof(MessageBoxAction), new PropertyMetadata(MessageBoxButton.OK));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public MessageBoxButton Button
        {
            get { return (MessageBoxButton)GetValue(ButtonProperty); }
            set { SetValue(ButtonProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var args = (InteractionRequestedEventArgs)parameter;
            var text = args.Context.Content as string ?? this.Text;
            var owner = Window.GetWindow(this.AssociatedObject);
            var result = owner == null
                ? MessageBox.Show(text, args.Context.Title ?? string.Empty, this.Button)
                : MessageBox.Show(owner, text, args.Context.Title ?? owner.Title, this.Button);
            var confirmation = args.Context as Confirmation;
            if (confirmation != null)
            {
                confirmation.Confirmed = result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
            }
            args.Callback();
        }
    }

    /// <summary>
    /// Shows the save-file or open-file dialog for a SaveFileDialogConfirmation or OpenFileDialogConfirmation.
    /// </summary>
    public class FileDialogAction : TriggerAction<FrameworkElement>
    {
        private const string SettingsFilter = "XML (*.xml)|*.xml";

        protected override void Invoke(object parameter)
        {
            var args = (InteractionRequestedEventArgs)parameter;
            var save = args.Context as SaveFileDialogConfirmation;
            var open = args.Context as OpenFileDialogConfirmation;
            FileDialog dialog = save != null ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            dialog.Filter = SettingsFilter;
            dialog.FileName = save != null ? save.FileName : open.FileName;
            bool confirmed = dialog.ShowDialog(Window.GetWindow(this.AssociatedObject)) == true;
            if (save != null)
            {
                save.FileName = dialog.FileName;
                save.Confirmed = confirmed;
            }
            else
            {
                open.FileName = dialog.FileName;
                open.Confirmed = confirmed;
            }
            args.Callback();
        }
    }
}
