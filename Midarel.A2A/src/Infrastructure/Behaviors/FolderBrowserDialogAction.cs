namespace Midarel.A2A.Infrastructure.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Interactivity;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

    /// <summary> Provides the ability to display a windows folder browser dialog. </summary>
    public class FolderBrowserDialogAction : TriggerAction<FrameworkElement> {
        /// <summary> Holds a reference value of <see cref="FolderBrowserDialogConfirmation"/>. </summary>
        private static readonly FolderBrowserDialogConfirmation NullObject =
            new FolderBrowserDialogConfirmation();

        /// <summary> Gets or sets a <see cref="string"/> value that when set displays on the dialog to describe the dialog to the user. </summary>
        public string Description {
            get {
                return (string)GetValue(DescriptionProperty);
            }

            set {
                SetValue(DescriptionProperty, value);
            }
        }

        /// <summary> Gets or sets a <see cref="Nullable{T}"/> value that when set determines the root folder displayed on the dialog. </summary>
        public Environment.SpecialFolder? RootFolder {
            get {
                return (Environment.SpecialFolder?)GetValue(RootFolderProperty);
            }

            set {
                SetValue(RootFolderProperty, value);
            }
        }

        /// <summary> Gets or sets a <see cref="string"/> value that when set determines the path initially selected on the dialog. </summary>
        public string SelectedPath {
            get {
                return (string)GetValue(SelectedPathProperty);
            }

            set {
                SetValue(SelectedPathProperty, value);
            }
        }

        /// <summary> Gets or sets a <see cref="Nullable{T}"/> value that determines whether the "New Folder" button is shown on the dialog. </summary>
        public bool? ShowNewFolderButton {
            get {
                return (bool?)GetValue(ShowNewFolderButtonProperty);
            }

            set {
                SetValue(ShowNewFolderButtonProperty, value);
            }
        }

        /// <summary>
        /// A null default means "not set", so the lookup chain in ApplyMessagePropertyValues falls
        /// through to the next source.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register(
                "Description",
                typeof(string),
                typeof(FolderBrowserDialogAction),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty RootFolderProperty =
            DependencyProperty.Register(
                "RootFolder",
                typeof(Environment.SpecialFolder?),
                typeof(FolderBrowserDialogAction),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedPathProperty =
            DependencyProperty.Register(
                "SelectedPath",
                typeof(string),
                typeof(FolderBrowserDialogAction),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ShowNewFolderButtonProperty =
            DependencyProperty.Register(
                "ShowNewFolderButton",
                typeof(bool?),
                typeof(FolderBrowserDialogAction),
                new UIPropertyMetadata(null));

        /// <summary> Invokes the "FolderBrowserDialogAction" action. </summary>
        /// <param name="parameter"> The <see cref="InteractionRequestedEventArgs"/> to use for processing the notification. </param>
        protected override void Invoke(object parameter) {
            // The parameter must be an InteractionRequestedEventArgs. Any other value leaves args
            // null, and the next line throws.
            var args = parameter as InteractionRequestedEventArgs;
            // Any context that is not a FolderBrowserDialogConfirmation falls back to the shared
            // static instance for reading values, so the dialog setup never sees a null context.
            var context = args.Context as FolderBrowserDialogConfirmation ?? NullObject;

            //// ReSharper disable RedundantNameQualifier
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            this.ApplyMessagePropertyValues(context, dialog);

            // Only a context that is a Confirmation gets the Confirmed flag. Other contexts
            // receive only the dialog values.
            var confirmation = args.Context as Confirmation;
            // The "as" cast yields null when the window does not implement IWin32Window.
            // ShowDialog then runs without an owner.
            var window = Window.GetWindow(this.AssociatedObject) as System.Windows.Forms.IWin32Window;
            if (dialog.ShowDialog(window) == System.Windows.Forms.DialogResult.OK) {
                // Results are copied back only on OK. On cancel the context keeps the values it
                // was sent with.
                this.ApplyDialogPropertyValues(args.Context as FolderBrowserDialogConfirmation, dialog);
                if (confirmation != null) {
                    confirmation.Confirmed = true;
                }
            }
            else {
                if (confirmation != null) {
                    confirmation.Confirmed = false;
                }
            }

            //// ReSharper restore RedundantNameQualifier

            args.Callback();
        }

        /// <summary> Applies default message context values to the dialog. </summary>
        /// <param name="context"> The action context to use for applying default values to the dialog. </param>
        /// <param name="dialog"> The <see cref="System.Windows.Forms.FolderBrowserDialog"/> to apply message context to. </param>
        private void ApplyMessagePropertyValues(
            FolderBrowserDialogConfirmation context,
            System.Windows.Forms.FolderBrowserDialog dialog) {
            // Each value is taken from the request context first, then from this action's own
            // property, then from the dialog's default. For example, if context.Description is
            // null and Description is "Pick a folder", the dialog shows "Pick a folder". If both
            // RootFolder values are null, the dialog keeps its Desktop root.
            dialog.Description = context.Description ?? this.Description ?? dialog.Description;
            dialog.RootFolder = context.RootFolder ?? this.RootFolder ?? dialog.RootFolder;
            dialog.SelectedPath = context.SelectedPath ?? this.SelectedPath ?? dialog.SelectedPath;
            dialog.ShowNewFolderButton = context.ShowNewFolderButton ?? this.ShowNewFolderButton ?? dialog.ShowNewFolderButton;
        }

        /// <summary> Applies the results from the dialog to the action context. </summary>
        /// <param name="context"> The action context to receive the results of the dialog. </param>
        /// <param name="dialog"> The <see cref="System.Windows.Forms.FolderBrowserDialog"/> to read the results from. </param>
        private void ApplyDialogPropertyValues(
            FolderBrowserDialogConfirmation context,
            System.Windows.Forms.FolderBrowserDialog dialog) {
            if (context == null) {
                return;
            }

            // All four values are written back, not just SelectedPath, so the context also holds
            // defaults the dialog supplied.
            context.Description = dialog.Description;
            context.RootFolder = dialog.RootFolder;
            context.SelectedPath = dialog.SelectedPath;
            context.ShowNewFolderButton = dialog.ShowNewFolderButton;
        }
    }
}
