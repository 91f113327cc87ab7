/*
 * Edits a property whose value is one of a fixed set of strings, shown as a popup combo box over
 * the cell. Both constructors load the current value into a StringChoice before init builds the
 * list, so CurrentIndex selects the matching row; the edit ends as soon as the selection changes.
 */
using System;
using Gtk;
using Gdk;

namespace solManager.Workspace.Configs.Editors
{
	/// <summary>
	/// Text editor for single-line combobox
	/// </summary>
	public class ComboEditor : Editor
	{
		ListStore listStore;
		Gtk.ComboBox combobox;
		sol.Types.StringChoice stringChoice;
		
		#region constructors
		
		private void init()
		{
			// create combobox
			listStore = new ListStore(typeof(string));
			
			// fill combobox with values
			combobox = new Gtk.ComboBox(listStore);
			for (int i = 0; i < stringChoice.Count; i++)
				listStore.AppendValues(stringChoice[i]);

			// The Changed handler is attached only after this and the popup, so setting the
			// initial selection does not end the edit at once.
			combobox.Active = stringChoice.CurrentIndex;
			
			
			
			CellRendererText cell = new CellRendererText();
			combobox.PackStart(cell, true);
			combobox.AddAttribute(cell, "text", 0);
			
			// add combobox to editor
			this.Add(combobox);
			this.lockEditor();
			
			// open the list right away
			combobox.Popup();
			// a choice ends the edit
			combobox.Changed += new EventHandler(combobox_Changed);
		}
		
		private void combobox_Changed(object sender, EventArgs e)
		{
			hideEditor(Status.Ok);
		}
		
		protected override void lockEditor()
		{
			base.lockEditor();
			
			// grab focus
			combobox.GrabFocus();
		}
		
		public ComboEditor(sol.Types.StringChoice choice, Gdk.Rectangle rect, string key, string val) : base(rect)
		{
			stringChoice = choice;
			stringChoice.fromString(val);
			
			init();
		}
		
		public ComboEditor(Type propType, Gdk.Rectangle rect, string key, string val) : base(rect)
		{
            // propType must be a StringChoice type with a public parameterless constructor; any
            // other type gives null here, and the constructor throws.
            stringChoice = Activator.CreateInstance(propType) as sol.Types.StringChoice;
            if (stringChoice == null)
            {
                throw new sol.Exception("Failed to create property descriptor");
            }
			stringChoice.fromString(val);

			init();
		}
		
		#endregion
		
		
		#region method overrides
		
		public override string getResult()
		{
			// -1 means nothing is selected, which yields an empty string.
			if (combobox.Active == -1)
				return "";
			return stringChoice[combobox.Active];
			
		}
		#endregion
		


	}
}
