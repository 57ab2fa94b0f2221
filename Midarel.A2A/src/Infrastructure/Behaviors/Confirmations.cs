namespace Midarel.A2A.Infrastructure.Behaviors
{
    using System;

    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

    /// <summary>
    /// Context of a message box request; the text comes from Content, else from the MessageBoxAction.
    /// </summary>
    public class MessageConfirmation : Confirmation
    {
    }

    /// <summary>
    /// Context of a save-file dialog request: the file name chosen.
    /// </summary>
    public class SaveFileDialogConfirmation : Confirmation
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// Context of an open-file dialog request: the file name chosen.
    /// </summary>
    public class OpenFileDialogConfirmation : Confirmation
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// Context of a folder browser dialog request; null values take the action's or the dialog's defaults.
    /// </summary>
    public class FolderBrowserDialogConfirmation : Confirmation
    {
        public string Description { get; set; }

        public Environment.SpecialFolder? RootFolder { get; set; }

        public string SelectedPath { get; set; }

        public bool? ShowNewFolderButton { get; set; }
    }
}
