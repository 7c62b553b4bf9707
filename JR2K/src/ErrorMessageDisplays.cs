/*
 * Turns an exception into three text sections (message, failing method, stack trace) and shows
 * them in a modal WPF error dialog with a hand icon. The exception overload fills the format
 * templates and passes the results to the string overload, which builds the caption and calls
 * MessageBox.Show. Both overloads catch and discard any exception raised while building or showing
 * the dialog.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace ACR.JR2K
{
    internal class ErrorMessageDisplays
    {
        /// <summary>
        /// Displays an error dialog for the exception arg.
        /// </summary>
        public static void ShowError(Exception argExcpt, string exCaption)
        {
            try
            {
                // When a property is null, its template is shown unchanged, with the literal {0}
                // placeholder still in the text.
                string exMessage = "Exception Message: {0}";
                string exTarget = "A System Exception has occured on the {0} module.";
                string exStack = "Stack Call: {0}";

                if (argExcpt.Message != null)
                {
                    exMessage = string.Format(exMessage, argExcpt.Message);
                }
                if (argExcpt.TargetSite != null)
                {
                    // TargetSite is a MethodBase, so its ToString supplies the method signature.
                    exTarget = string.Format(exTarget, argExcpt.TargetSite);
                }
                if (argExcpt.StackTrace != null)
                {
                    exStack = string.Format(exStack, argExcpt.StackTrace);
                }

                // Display errors in a separate function
                ShowError(exCaption, exMessage, exTarget, exStack);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Display the supplied error contents in an Error dialog.
        /// </summary>
        public static void ShowError(string exCaption, string exMessage, string exTarget, string exStack)
        {
            try
            {
                // The fixed prefix comes first, so a caption of "Load" ends the title with "Load".
                string sCaption = "TrendReader Jr Error! " + exCaption;

                // The three sections are separated by blank lines, and the call blocks until the
                // user presses OK.
                MessageBox.Show(exMessage + "\n\n" +
                                exTarget + "\n\n" +
                                exStack + "\n",
                                sCaption,
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);

            }
            catch (Exception)
            {
            }
        }
    }
}
