/*
 * Keeps a read-only log window whose position and size are saved under the "LogView" setting as
 * "x;y;w;h". Closing the window only hides it, and each message shows it again, appends the text
 * and scrolls to the end.
 */
using System;
using Gtk;

namespace solManager.Utils.LogImp
{
    public class View
    {
         private Gtk.Window window;
         private Gtk.TextView textView;
         private Gtk.ScrolledWindow scrollView;

        public View()
        {
            window = new Gtk.Window("Log");
            window.DeleteEvent += new DeleteEventHandler(window_DeleteEvent);
            window.Resize(500, 300);

            scrollView = new Gtk.ScrolledWindow();
            window.Add(scrollView);

            textView = new Gtk.TextView();
            textView.Editable = false;
            scrollView.Add(textView);


            // Saved geometry replaces the 500x300 default before the window is shown; if there is
            // no saved setting, the default stays.
            restoreSettings();
            window.ShowAll();
        }
        
        public void saveSettings()
        {
            window.Deiconify();

            int x, y;
            window.GetPosition(out x, out y);
            int w, h;
            window.GetSize(out w, out h);

            // Saved as "x;y;w;h", for example "10;20;500;300", which is the format restoreSettings
            // parses.
            Settings.Get().setProperty("LogView", String.Format("{0};{1};{2};{3}", x, y, w, h));
        }

        public void restoreSettings()
        {
            string s;

            if (Settings.Get().getProperty("LogView", out s))
            {
                string[] p = s.Split(';');

                // A value without exactly four parts, or with parts that are not integers, is
                // ignored, and the current geometry stays.
                if (p.Length == 4)
                {
                    try
                    {
                        int x = int.Parse(p[0]);
                        int y = int.Parse(p[1]);
                        int w = int.Parse(p[2]);
                        int h = int.Parse(p[3]);

                        window.Move(x, y);
                        window.Resize(w, h);

                    }
                    catch (System.FormatException) { }
                    catch (System.OverflowException) { }
                }
            }
        }

        public bool isVisible()
        {
            return window.Visible;
        }

        public void hide()
        {
            window.Hide();
        }

        public void show()
        {
            window.ShowAll();
        }

        public void clear()
        {
            textView.Buffer.Clear();
        }

        public void message(string msg)
        {
            if (!isVisible())
                show();

            TextIter end = textView.Buffer.EndIter;
            textView.Buffer.Insert(ref end, msg);
            // The second iterator is read after the insert, so the view scrolls to the new end.
            textView.ScrollToIter(textView.Buffer.EndIter, 0.0, false, 0.0, 1.0);

            // Drains pending GTK events so the new text is drawn before message returns, even if
            // the caller keeps the main loop busy.
            while (Gtk.Application.EventsPending())
                Gtk.Application.RunIteration();
        }
        private void window_DeleteEvent(object o, DeleteEventArgs args)
        {
            hide();
            // Setting RetVal to true stops the default destroy, so the same window and text buffer
            // are reused on the next show.
            args.RetVal = true;
        }
    }
}
