/*
 * Dialogs callers can await: an information message, and a confirmation whose buttons default to
 * OK and Cancel.
 */
using System.Threading.Tasks;

namespace ConfigurationApp.Services;

public interface IDialogService
{
    Task ShowInfoAsync(string title, string message);
    Task<bool> ConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel");
}
