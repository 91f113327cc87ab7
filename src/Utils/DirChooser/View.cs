/*
 * Shows a folder-select dialog over the main window. The start folder is stored and applied only
 * when run is called, so InitialFolder can still change after construction. run destroys the
 * dialog, so each View is single use.
 */
using Gtk;

namespace solManager.Utils.DirChooser
{
    public class View
    {
        private FileChooserDialog dialog;

        public View(string title)
            : this(title, null)
        {
        }

        public View(string title, string initialFolder)
        {
            startFolder = initialFolder;
            dialog = new FileChooserDialog(title, solManager.Workspace.View.GetMainWindow(), FileChooserAction.SelectFolder,
                    Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Open, ResponseType.Ok);
        }
        
        private string startFolder = null;
        
        public string InitialFolder
        {
            get
            {
                return startFolder;
            }
            set
            {
                startFolder = value;
            }
        }

        public string run()
        {
            if (startFolder != null)
                dialog.SetCurrentFolder(startFolder);

            int result = dialog.Run();

            // Filename is read before Destroy, while the widget still exists, but it is returned
            // only on Ok; any other response gives null.
            string folder = dialog.Filename;
            dialog.Destroy();

            if (result == (int)ResponseType.Ok)
            {
                return folder;
            }

            return null;
        }        
    }
}
