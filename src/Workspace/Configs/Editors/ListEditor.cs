using System;
using Gtk;
using Glade;

using Gdk;


namespace solManager.Workspace.Configs.Editors
{
	public class ListEditor : Editor
	{
		Gtk.HBox hBox;
		Gtk.Entry entry;
		Gtk.ScrolledWindow scroller;
		Gtk.TextView textview;
		Gtk.Button button;
		
		sol.Types.List listEdit;
		
		public ListEditor(Type propType, Gdk.Rectangle rect, string key, string val) : base(rect)
		{
            // propType must be sol.Types.List or a subclass; for any other type the cast gives
            // null.
            listEdit = Activator.CreateInstance(propType) as sol.Types.List;
            if (listEdit == null)
            {
                throw new sol.Exception("Failed to create property descriptor");
            }
            // This only seeds the list. getResult reparses whatever text the widget holds when the
            // edit ends.
            listEdit.fromString(val);

			// create horiz box
			hBox = new Gtk.HBox(false, 0);
			
			this.Add(hBox);
			
			// If this list has more than one row, use a text viewer
			if (val.IndexOf("\n") != -1)
			{
				// create a text view editor for multiline values
				scroller = new ScrolledWindow();
				textview = new TextView();
				textview.Buffer.Text = val;
				textview.CursorVisible = true;
				
				scroller.Add(textview);
				hBox.PackStart(scroller, true, true, 1);

				// attach a key press event
				textview.KeyPressEvent += new KeyPressEventHandler(textview_KeyPressEvent);
			}
			else
			{
				// create an entry for single-line values
				entry = new Entry(val);
				entry.HasFrame = false;

				hBox.PackStart(entry, true, true, 1);

				// attach key press event
				entry.KeyPressEvent += new KeyPressEventHandler(entry_KeyPressEvent);
			}
			
			// create open editor dialog button
			button = new Gtk.Button();
			button.Label = "...";
			hBox.PackStart(button, false, false, 0);

			// attach clicked event
			button.Clicked += new EventHandler(button_Clicked);
			
			// enable widgets
			this.lockEditor();
		}
		
		protected override void lockEditor()
		{
			base.lockEditor();
			
			// grab focus
            if (entry != null)
            {
			    entry.GrabFocus();
            }
            else if (textview != null)
            {
                textview.GrabFocus();
            }
		}
		
		/// <summary>
		/// ConnectBefore runs this ahead of the widget's own key handling. Without it, the widget
		/// could consume Return or Escape first.
		/// </summary>
		[GLib.ConnectBefore]
		private void entry_KeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Escape)
			{
				// esc = cancel edit
				hideEditor(Status.Cancelled);
			}
			else
			if (args.Event.Key == Gdk.Key.Return)
			{
				// enter = ok
				hideEditor(Status.Ok);
			}
		}
		[GLib.ConnectBefore]
		private void textview_KeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Escape)
			{
				// esc = cancel edit
				hideEditor(Status.Cancelled);
			}
		}
		
		/// <summary>
		/// The text round-trips through listEdit, so the result is always in the form toString
		/// produces.
		/// </summary>
		public override string getResult()
		{
            if (entry != null)
            {
                listEdit.fromString(entry.Text);
            }
            else
            {
                listEdit.fromString(textview.Buffer.Text);
            }

            return listEdit.toString();
		}
		
		/// <summary>
		/// Open ListEditor dialog
		/// </summary>
		private void button_Clicked(object sender, EventArgs e)
		{
			// hide this window
			unlockEditor();
		
			// The current text is parsed first, so the dialog starts from the user's unsaved
			// typing.
			if (entry != null)
            {
                listEdit.fromString(entry.Text);
            }
            else if (textview != null)
            {
                listEdit.fromString(textview.Buffer.Text);
            }

            ListEditorDlg dlg = new ListEditorDlg(listEdit.Items);
			
			if (dlg.run())
			{
				// pass unparsed string result
				listEdit.Items = dlg.Lines;

				// pass result to textedot
				if (entry != null)
				{
                    entry.Text = listEdit.toString();
                    // Selecting everything means further typing replaces the value the dialog
                    // produced.
                    entry.SelectRegion(0, -1);
				}
				else if (textview != null)
                {
                    textview.Buffer.Text = listEdit.toString();
				}
			}
			
			// The editor is grabbed again whether the dialog was accepted or not.
			lockEditor();
		}
	}
}
