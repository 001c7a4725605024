using System.Threading.Tasks;
using System.Windows;

namespace ConfigurationApp.Services
{
    /// <summary>
    /// Dialog service for showing message boxes and confirmations
    /// </summary>
    public sealed class DialogService : IDialogService
    {
        /// <summary>
        /// Show informational message box
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <returns>Task representing the async operation</returns>
        public Task ShowInfoAsync(string title, string message)
        {
            // Application.Current must exist; the message box is shown on the UI thread no matter
            // which thread calls this.
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
            }).Task;
        }

        /// <summary>
        /// Show confirmation dialog
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <param name="accept">Accept button text</param>
        /// <param name="cancel">Cancel button text</param>
        /// <returns>Task representing the async operation with boolean result</returns>
        public Task<bool> ConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel")
        {
            // The accept and cancel texts are not applied; the standard OK/Cancel buttons are
            // used, with Cancel as the default answer.
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var result = MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                // Closing the box any other way counts as declined.
                return result == MessageBoxResult.OK;
            }).Task;
        }
    }
}
