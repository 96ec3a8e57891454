using System.Windows.Forms;

namespace Selmedex
{
    /// <summary>
    /// This is the helper class that is used to select a folder.
    /// </summary>
    public class FolderBrowser
    {
        /// <summary>
        /// This function shows the select folder dialogue. 
        /// </summary>
        /// <param name="selectedPath">Sets the folder to be selected by default.(if any)</param>
        /// <param name="showNewFolderButton">Specifies whether or not to show the crerate new folder button</param>
        /// <returns>Indicates whether or not the user has selected a folder</returns>
        public static bool ShowDialogue(ref string selectedPath, bool showNewFolderButton)
        {
            // The dialog is modal and blocks until the user closes it.
            System.Windows.Forms.FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = selectedPath;
            fbd.ShowNewFolderButton = showNewFolderButton;

            DialogResult retVal = fbd.ShowDialog();
            // selectedPath is copied back even when the user cancels, so callers should check the
            // return value before using it.
            selectedPath = fbd.SelectedPath;

            if (retVal == DialogResult.OK)
            {
                return true;
            }

            return false;
        }

    }
}
