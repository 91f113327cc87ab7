/*
 * Inline property editor made of a single frameless text entry, where Escape ends editing as
 * cancelled and Return as accepted; getResult returns the typed text.
 */
using Gtk;
using Gdk;

namespace solManager.Workspace.Configs.Editors
{
	public class TextEditor : Editor
	{
		private Entry			entry;
		
		public TextEditor(Rectangle rect, string key, string val) : base(rect)
		{
			entry = new Entry(val);
			this.Add(entry);
			entry.HasFrame = false;
			
			entry.KeyPressEvent += new KeyPressEventHandler(entry_KeyPressEvent);
			
			lockEditor();
		}
		
		protected override void lockEditor()
		{
			base.lockEditor();
			entry.GrabFocus();
		}
		
		/// <summary>
		/// ConnectBefore runs this handler ahead of the entry's default key processing.
		/// </summary>
		[GLib.ConnectBefore]
		private void entry_KeyPressEvent(object o, KeyPressEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Escape) {
				hideEditor(Status.Cancelled);
			} else if (args.Event.Key == Gdk.Key.Return) {
				hideEditor(Status.Ok);
			}
		}
		
		public override string getResult()
		{
			return entry.Text;
		}
	}
}
