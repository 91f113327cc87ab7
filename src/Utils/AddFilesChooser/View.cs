/*
 * Shows a modal, multi-select open dialog over the main window. Its filters come from the active
 * configuration's FileFilters, followed by fixed text, HTML and all-files filters. Run applies the
 * start folder, waits for a response, reads every selected path through a direct GTK call and
 * destroys the dialog, so each View can be run only once.
 */
using System;
using Gtk;

using solManager.Utils;


namespace solManager.Utils.AddFilesChooser
{
    public class View
    {
        private FileChooserDialog dialog;

        // Gtk# frees the names of FileChooser.Filenames wrongly, which aborts the program: they are left unfreed
        [System.Runtime.InteropServices.DllImport("libgtk-x11-2.0.so.0")]
        static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);
        
        public View(string label)
            : this(label, null)
        {
        }

        private string startFolder;

        public View(string label, string initialFolder)
        {
            startFolder = initialFolder;
            
            dialog = new FileChooserDialog(label, solManager.Workspace.View.GetMainWindow(), FileChooserAction.Open,
                    Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Open, ResponseType.Ok);
            dialog.Modal = true;
            dialog.SelectMultiple = true;
            
            solManager.Workspace.Controller controller = solManager.Workspace.Controller.Get();

            sol.Configuration conf = null;
            // Configuration filters are added only when an active configuration is set and the
            // workspace finds it; otherwise just the three fixed filters appear.
            if (controller.ActiveConfiguration != null)
                conf = controller.Workspace.getConfiguration(controller.ActiveConfiguration);
            
            if (conf != null)
            {
                
                string[] fl = conf.Info.FileFilters;
                foreach (string f in fl)
                {
                    // Each entry has the form "name|pattern,pattern"; for example,
                    // "Sources|*.c,*.h" gives a filter named "Sources" with two patterns.
                    string[] pair = f.Split('|');

                    string[] pattern = pair[1].Split(',');

                    FileFilter filter = new FileFilter();
                    filter.Name = pair[0];
                    foreach (string p in pattern)
                    {
                        filter.AddPattern(p);
                    }
                    dialog.AddFilter(filter);

                }
            }

                FileFilter textFilter = new FileFilter();
                textFilter.Name = "Text documents";
                textFilter.AddPattern("*.txt");
                textFilter.AddPattern("*.doc");
                dialog.AddFilter(textFilter);
                    
                FileFilter htmlFilter = new FileFilter();
                htmlFilter.Name = "HTML documents";
                htmlFilter.AddPattern("*.htm");
                htmlFilter.AddPattern("*.html");                
                dialog.AddFilter(htmlFilter);

                FileFilter allFilter = new FileFilter();
                allFilter.Name = "All files";
                allFilter.AddPattern("*");
                dialog.AddFilter(allFilter);
        
        }

        public string[] Run()
        {
            if (startFolder != null)
                dialog.SetCurrentFolder(startFolder);

            int result = dialog.Run();

            string[] files = null;
            // Paths are read only on Ok; any other response, including closing the window, returns
            // null.
            if (result == (int)ResponseType.Ok)
            {
                // The SList wraps the returned list with the list owned and its string elements
                // not owned.
                files = GLib.Marshaller.ListToArray<string>(new GLib.SList(gtk_file_chooser_get_filenames(dialog.Handle), typeof(string), true, false));
            }

            // The dialog is destroyed after the filenames have been read from it.
            dialog.Destroy();
            return files;
        }        
    }
}
