using System;
using Gtk;
using Glade;

using Gdk;


namespace solManager.Workspace.Configs.Editors
{
	public class ReferencesEditor : Editor
	{
		Gtk.HBox hBox;
		Gtk.Entry entry;
        Gtk.Button button;

        sol.Types.Basic refsEdit;

        public ReferencesEditor(Type propType, Gdk.Rectangle rect, string key, string val)
            : base(rect)
        {
            // A type that is not a sol.Types.Basic yields null here and is rejected below.
            refsEdit = Activator.CreateInstance(propType) as sol.Types.Basic;
            if (refsEdit == null)
            {
                throw new sol.Exception("Failed to create property descriptor");
            }
            refsEdit.fromString(val);
			
			// create horiz box
			hBox = new Gtk.HBox(false, 0);
			
			this.Add(hBox);
			
			// create an entry
			entry = new Entry(val);
			entry.HasFrame = false;
			
			// create open editor dialog button
			button = new Gtk.Button();
			button.Label = "...";
			
			hBox.PackStart(entry, true, true, 1);
			hBox.PackStart(button, false, true, 0);
			
			// attach key press event
			entry.KeyPressEvent += new KeyPressEventHandler(entry_KeyPressEvent);
			// attach clicked event
			button.Clicked += new EventHandler(button_Clicked);
			
			// enable widgets
			this.lockEditor();
			
		}
		
		protected override void lockEditor()
		{
			base.lockEditor();
			
			// grab focus
			entry.GrabFocus();
			
		}
		
		/// <summary>
		/// ConnectBefore runs this ahead of the entry's own key handling, so Escape and Return
		/// reach it.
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
		
		public override string getResult()
		{
            // The result is the entry's text, so typed edits and dialog results both come back
            // through it.
            return entry.Text;
        }
		
		/// <summary>
		/// Open ReferencesEditor dialog
		/// </summary>
		private void button_Clicked(object sender, EventArgs e)
		{
			// hide this window
			Hide();
		
			// create dialog
			ReferencesEditorDlg dlg = new ReferencesEditorDlg(entry.Text);
			
			if (dlg.run())
			{
				// pass result to textedot
				entry.Text = dlg.ReferencesText;
				// Selects all of the new text.
				entry.SelectRegion(0, -1);
			}
			
			// Shown again whether or not the dialog was accepted.
			Show();	
		}
	}
}
