using System;
using Gtk;
using Gdk;

namespace solManager.Workspace.Configs.Editors
{
	/// <summary>
	/// Every editor window should inherit this class.
	/// </summary>
	public abstract class Editor : Gtk.Window, Gtk.CellEditable
	{
		public enum Status
		{
			Ok,
			Cancelled,
			FocusLost
		}
		
		private string path;
		private Status status = Status.Ok;
		
		/// <summary>
		/// Return result from this editor
		/// </summary>
		/// <returns>New value</returns>
		public abstract string getResult();
		
		#region constructors
		
		/// <summary>
		/// The popup window is placed over the cell. rect is in root-window coordinates, so
		/// EditorRenderer shifts the cell area by the tree's origin before passing it in.
		/// </summary>
		public Editor(Gdk.Rectangle rect) : base(Gtk.WindowType.Popup)
		{
			this.DestroyWithParent = true;
			this.CanFocus = true;

			this.Move(rect.X, rect.Y);
			this.Resize(rect.Width, rect.Height);
			
			this.ButtonPressEvent += new ButtonPressEventHandler(Editor_ButtonPressEvent);
			this.FocusOutEvent += new FocusOutEventHandler(Editor_FocusOutEvent);
		}
		
		#endregion
		
		#region helper methods
		
		protected virtual void lockEditor()
		{
			// show, grab mouse & keyboard
			this.ShowAll();
			
			// With owner_events true, a click outside this popup is still delivered here. That
			// lets Editor_ButtonPressEvent close the editor. The keyboard grab keeps keystrokes in
			// the editor while it is shown.
			Gtk.Grab.Add(this);
			Gdk.Pointer.Grab(
				                this.GdkWindow, 
				                true, 
				                Gdk.EventMask.PointerMotionMask | Gdk.EventMask.ButtonPressMask, 
				                null,
				                null,
				                Gtk.Global.CurrentEventTime);
			Gdk.Keyboard.Grab(
				                this.GdkWindow,
				                true, 
				                Gtk.Global.CurrentEventTime);
				                
		}
		
		
		protected virtual void unlockEditor()
		{
			// remove grab from mouse and keyboard
			Gtk.Grab.Remove(this);
			Gdk.Pointer.Ungrab(Gtk.Global.CurrentEventTime);
			Gdk.Keyboard.Ungrab(Gtk.Global.CurrentEventTime);

			// Grabs are released before hiding, so a dialog opened afterwards can take the pointer
			// and keyboard.
			this.Hide();
		}
		
		
		/// <summary>
		/// Editor lost focus
		/// </summary>
		private void Editor_FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
		{
			hideEditor(Status.FocusLost);
		}
		
		
		#endregion
		
		#region properties
		
		public Status EditStatus
		{
			get { return status; }
		}
		
		public virtual bool isCancelled()
		{
			return (status == Status.Cancelled);
		}
		
		#endregion
		
		/// <summary>
		/// Closes the editor with the given status. Subscribers to EditingDone see the editor
		/// already released and hidden.
		/// </summary>
		public void hideEditor(Status status)
		{
			// a hidden editor has ended its edit, or waits for its dialog: the focus it loses ends nothing
			// (a choice in the combo editor's list, whose grab took the focus, still does)
			if (!this.Visible && status == Status.FocusLost)
				return;
			
			unlockEditor();
			
			// This must be set before FinishEditing, because the EditingDone handler in
			// EditorRenderer reads isCancelled().
			this.status = status;

			// EditingDone always fires before WidgetRemoved.
			FinishEditing();
			RemoveWidget();
		}
		
		
		#region editable methods

		
		
		// same as editable.Start / RemoveWidget / FinishEditing
		private EventHandler OnEditingDone;
		private EventHandler OnWidgetRemoved;
		
		public virtual event EventHandler EditingDone 
		{
			add { OnEditingDone += value; }
			remove { OnEditingDone -= value; }
		}
		
		public virtual event EventHandler WidgetRemoved
		{
			add { OnWidgetRemoved += value; }
			remove { OnWidgetRemoved -= value; }
		}
		
		public void FinishEditing()
		{
			if (OnEditingDone != null)
			{
				OnEditingDone(this, new EventArgs());
			}
		}
		
		public void RemoveWidget()
		{
			if (OnWidgetRemoved != null)
			{
				OnWidgetRemoved(this, new EventArgs());
			}
		}
		
		/// <summary>
		/// Nothing to do here: the editor is already shown and grabbed by its constructor.
		/// </summary>
		public void StartEditing(Event evt)
		{
		}

		#endregion
		
		/// <summary>
		/// Pass mouse events to parent widget
		/// </summary>
		private void Editor_ButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
		{
			// get mouse position
			int mouseX = (int)args.Event.XRoot;
			int mouseY = (int)args.Event.YRoot;
			
			// get allocation
             int rootX, rootY;
			this.GdkWindow.GetRootOrigin(out rootX, out rootY);
			rootX += this.Allocation.X;
			rootY += this.Allocation.Y;
			
			Gdk.Rectangle origAlloc = this.Allocation;
			
			// origin
			int origx = origAlloc.X + rootX;
			int origy = origAlloc.Y + rootY;
			int endx = origx + origAlloc.Width;
			int endy = origy + origAlloc.Height;
			
			// The comparisons are strict, so a click exactly on the edge counts as outside and
			// closes the editor.
			if (mouseX > origx && mouseX < endx && mouseY > origy && mouseY < endy)
			{
				// this was local event
				return;
			}
			
			// click outside the editor closes it
			hideEditor(Status.FocusLost);
		}

		#region properties
		
		public string Path
		{
			get { return path; }
			set { path = value; }
		}
		
		#endregion
	}
}
