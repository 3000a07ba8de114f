/*
 * Wraps WPF's MessageBox in three dialogs: a yes/no question with a title from the caller, and an
 * error and an information message whose titles come from the program's resources.
 */
using JetBrains.Annotations;
using System.Windows;

namespace IXSALIA.Journal.PM25SW.UI
{
    /// <summary>
    /// Shows the program's questions, errors and information in message boxes.
    /// </summary>
    public static class MessageBoxUtils
    {
        /// <returns>true when the user answered yes</returns>
        public static bool ShowQuestion([NotNull] string message, [NotNull] string title)
        {
            // Any result other than Yes returns false.
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                   MessageBoxResult.Yes;
        }

        public static void ShowError([NotNull] string message)
        {
            // The caller passes only the message, so every error box shares the one resource
            // title.
            MessageBox.Show(message, Properties.Resources.ErrorOccurredMessageTitle, MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        public static void ShowInformation([NotNull] string message)
        {
            MessageBox.Show(message, Properties.Resources.InformationOccurredMessageTitle, MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
}
