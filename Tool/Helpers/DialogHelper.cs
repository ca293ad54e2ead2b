using System.Windows.Forms;
using static Tool.BindingObject;
using Tool.HTTPConfiguration;
using Tool.ImportWebServiceConfiguration;
using Tool.MultipleWebServiceConfiguration;
using Tool.NewConfiguration;
using Tool.TestAuthentication;
using Tool.TestWebServiceConfiguration;
using Tool.WSDLConfiguration;

namespace Tool.Helpers
{
    /// <summary>
    /// De nuova classe, la classe di utilità utilizzata per le form.
    /// </summary>
    public class DialogHelper
    {
        /// <summary>
        /// Cancel means stay on the form (false); No means discard and leave (true); Yes returns
        /// whatever the save callback reports.
        /// </summary>
        public static VerifyCancelResult VerifyCancel(string notSavedMessage, VerifyCancelCallback onYesCallback)
        {
            var retval = new VerifyCancelResult ();
            retval.DialogResult = ChangesNotSavedMessage(notSavedMessage);

            switch (retval.DialogResult)
            {
                case DialogResult.Cancel:
                    retval.Result = false;
                    break;
                case DialogResult.Yes:
                    retval.Result = onYesCallback ();
                    break;
                default:
                    retval.Result = true;
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Show a dialog message stating that there are unsaved changed and if the user really want to cancel
        /// </summary>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static DialogResult ChangesNotSavedMessage(string caption)
        {
            // Button3 (Cancel) is the default, so pressing Enter keeps the user on the form.
            return
                MessageBox.Show(Language.Text(LanguageConstants.CancelNewOperationChangesWillBeLost),
                                caption, MessageBoxButtons.YesNoCancel,
                                MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
        }

        /// <summary>
        /// Show a dialog message stating that we must select a operation in order to continue
        /// </summary>
        public static void SelectOperationMessage()
        {
            string caption = Language.Text(LanguageConstants.CaptionWarning);
            MessageBox.Show(Language.Text(LanguageConstants.MessageSelectOperation), caption,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows a dialog message asking if the user really wants to delete the given operations
        /// </summary>
        /// <param name="operationName"></param>
        /// <returns></returns>
        public static DialogResult DeleteMultipleOperationMessage(string operationName)
        {
            string caption = Language.Text(LanguageConstants.CaptionAlert);

            return
                MessageBox.Show(string.Format(Language.Text(LanguageConstants.MessageDeleteMultipleOperation), operationName), caption, MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question);
        }

        /// <summary>
        /// Shows a dialog message asking if the user really wants to delete the given operation
        /// </summary>
        /// <param name="operationName"></param>
        /// <returns></returns>
        public static DialogResult DeleteSingleOperationMessage(string operationName)
        {
            string caption = Language.Text(LanguageConstants.CaptionAlert);

            return
                MessageBox.Show(string.Format(Language.Text(LanguageConstants.MessageDeleteSingleOperation), operationName), caption, MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question);
        }

        /// <summary>
        /// Shows a dialog letting the user to select a WSDL file
        /// </summary>
        /// <returns></returns>
        public static string GetWsdlFile()
        {
            return getFile(new OpenFileDialog(), "wsdl", Language.Text(LanguageConstants.ImportText), LanguageConstants.OpenFileDialogCaption);
        }

        /// <summary>
        /// Shows a dialog letting the user to select a LANRINEX file
        /// </summary>
        /// <returns></returns>
        public static string GetLanrinexFile()
        {
            return getFile(new OpenFileDialog(), "lanrinex", Language.Text(LanguageConstants.LANRINEXFileText), LanguageConstants.OpenFileDialogCaption);
        }

        /// <summary>
        /// Shows a dialog letting the user to save a file as a specific LANRINEX file
        /// </summary>
        /// <returns></returns>
        public static string GetLanrinexFileToSave()
        {
            return getFile(new SaveFileDialog(), "lanrinex", Language.Text(LanguageConstants.LANRINEXFileText), LanguageConstants.OpenFileDialogSaveCaption);
        }

        private static string getFile(FileDialog dialog, string extenstion, string extenstionDisplayName, LanguageConstants title)
        {
            dialog.Title = Language.Text(title, extenstionDisplayName);
            dialog.DefaultExt = extenstion;
            // Builds a filter with two entries, the given extension first and then all files; for
            // example "LANRINEX|*.lanrinex|All files|*.*".
            dialog.Filter = extenstionDisplayName + "|*." + extenstion + "|" + Language.Text(LanguageConstants.AllFilesText) + "|*.*";

            //Append extension
            dialog.AddExtension = true;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.FileName;
            }

            // Cancelling the dialog returns an empty string, not null, so callers must check for
            // an empty string.
            return "";
        }

        public static bool HandleCancel(Lanrinex.Lanrinex lanrinex, string _orginalLanrinexMd5, BaseForm _form, VerifyCancelCallback cancelCallback)
        {
            // The dump stream is disposed here after hashing; the MD5 of the current state is
            // compared with the one taken when the form opened.
            using (var stream = lanrinex.XMLDumpStream)
            {
                if (!DataHelper.VerifyMd5Hash(stream, _orginalLanrinexMd5))
                {
                    return SetCancelResult(_form, cancelCallback);
                }
            }
            // Unchanged content closes without asking.
            return true;
        }

        public static bool SetCancelResult(BaseForm _form, VerifyCancelCallback cancelCallback)
        {
            var result = VerifyCancel(_form.Text, cancelCallback);

            // Maps the answer onto the form: Yes closes it as OK, No closes it as Cancel, and
            // anything else (Cancel) sets None so the form stays open.
            switch (result.DialogResult)
            {
                case DialogResult.Yes:
                    _form.DialogResult = DialogResult.OK;
                    break;
                case DialogResult.No:
                    _form.DialogResult = DialogResult.Cancel;
                    break;
                default:
                    _form.DialogResult = DialogResult.None;
                    break;
            }

            return result.Result;
        }
    }
}
