/*
 * Modal dialog for editing a semicolon-separated list of references. The constructor loads the
 * Glade layout, splits the incoming string into entries and fills three lists: assemblies reported
 * by gacutil, the workspace's projects, and the current references. The add button appends entries
 * from whichever notebook page is showing, and the remove button deletes the selected ones. Both
 * buttons rebuild the references list from the string collection afterwards. When run returns
 * true, ReferencesText gives the edited list joined back with semicolons.
 */
using System;
using System.Collections.Specialized;
using sol;
using solManager.Utils;
using Log = solManager.Utils.Log;
using solManager.Workspace;

namespace solManager.Workspace.Configs.Editors
{
	public class ReferencesEditorDlg
	{
		[Glade.Widget] private Gtk.Dialog	refeditdlg;
		[Glade.Widget] private Gtk.TreeView	gacview;
		[Glade.Widget] private Gtk.TreeView	projview;
		[Glade.Widget] private Gtk.TreeView	refsview;
		[Glade.Widget] private Gtk.Notebook	notebook;

		private Gtk.ListStore 	store_GAC;
		private Gtk.ListStore 	store_Projects;
		private Gtk.ListStore 	store_Refs;
		
		/// <summary>
		/// Each entry has the form KIND=value, where KIND is GAC, LOCAL or FILE; this collection,
		/// not store_Refs, is what ReferencesText returns.
		/// </summary>
		private StringCollection	references;
		
		public ReferencesEditorDlg(string refs)
		{
			Glade.XML gladeXML = new Glade.XML (null, Util.GetResourceName ("solManager.Resources.RefsEditDialog.refseditdlg.glade"), "refeditdlg", null);
			gladeXML.Autoconnect (this);

			references = new StringCollection();
			// A null or empty string leaves the collection empty, so an unedited dialog returns an
			// empty string.
			if(refs != null && refs.Length > 0) 
				references.AddRange(refs.Split(';'));
			
			// The init calls create the list stores that the fill calls append to, so they must
			// run first.
			initGACView();
			initProjectsView();
			initRefsView();
			
			fillGACView();
			fillProjectsView();
			fillRefsView();
		}
		
		private void initGACView()
		{
			store_GAC = new Gtk.ListStore(typeof(string), typeof(string), typeof(string), typeof(string));
			gacview.Model = store_GAC;
			Gtk.CellRendererText cell = new Gtk.CellRendererText ();
			Gtk.TreeViewColumn col;
			col = new Gtk.TreeViewColumn ();
			col.Title = "Assembly";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 0);
			gacview.AppendColumn (col);
			col = new Gtk.TreeViewColumn ();
			col.Title = "Version";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 1);
			gacview.AppendColumn (col);
			col = new Gtk.TreeViewColumn ();
			col.Title = "Culture";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 2);
			gacview.AppendColumn (col);
			col = new Gtk.TreeViewColumn ();
			col.Title = "Public token";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 3);
			gacview.AppendColumn (col);
		}
		
		private void initProjectsView()
		{
			store_Projects = new Gtk.ListStore(typeof (string), typeof (Project));
			projview.Model = store_Projects;
			Gtk.CellRendererText cell = new Gtk.CellRendererText ();
			Gtk.TreeViewColumn col;
			col = new Gtk.TreeViewColumn ();
			col.Title = "Project";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 0);
			projview.AppendColumn (col);
		}

		private void initRefsView()
		{
			store_Refs = new Gtk.ListStore(typeof(string), typeof(string), typeof(int));
			refsview.Model = store_Refs;
			Gtk.CellRendererText cell = new Gtk.CellRendererText ();
			Gtk.TreeViewColumn col;
			col = new Gtk.TreeViewColumn ();
			col.Title = "Reference";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 0);
			refsview.AppendColumn (col);
			col = new Gtk.TreeViewColumn ();
			col.Title = "Type";
			col.PackStart (cell, true);
			col.AddAttribute (cell, "text", 1);
			refsview.AppendColumn (col);
		}
		
		private void fillGACView()
		{
			try {
				string gacutil;
				// The gacutil path comes from the saved settings; without it the throw lands in
				// the catch below and the GAC list stays empty.
				if(!Settings.Get().getProperty("gacutil", out gacutil))
					throw new sol.Exception("Gacutil configuration settings not found. You may need to configure gacutil path in Edit->Preferences dialog");
				
				System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(gacutil);
				info.Arguments = "/l";
				info.RedirectStandardOutput = true;
				info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				info.UseShellExecute = false;
				
				System.Diagnostics.Process proc = System.Diagnostics.Process.Start(info);
				// Standard output is read to the end before waiting, so the child cannot block on
				// a full pipe while this side waits for it to exit.
				string output = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				proc.Close();
				
				string[] segments = output.Split('\n');
				foreach(string segment in segments) {
					// Only lines carrying Version, Culture and a 16-character PublicKeyToken
					// match; headers and other lines are skipped.
					System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(segment, "(?<assembly>.*?),\\s*?Version=(?<version>.*?),\\s*?Culture=(?<culture>.*?),\\s*?PublicKeyToken=(?<token>.{16})");
					if(m != null && m.Success)
						store_GAC.AppendValues(m.Groups["assembly"].Value.Trim(), m.Groups["version"].Value.Trim(), m.Groups["culture"].Value.Trim(), m.Groups["token"].Value.Trim());
				}
			} catch(System.Exception e) {
				Log.Get().message("Error while retreiving global cache assemblies:\n{0}\n", e.Message);
				MsgBox.Show(MsgBox.Type.Exclamation, MsgBox.ButtonSet.Ok, "Unable to retreive global assembly cache content\nCheck configuration for correct path to gacutil");
			}
		}
		
		private void fillProjectsView()
		{
			sol.Workspace ws = solManager.Workspace.Controller.Get().Workspace;
			int count = ws.NumProjects;
			for(int i = 0;i < count;i ++) {
				Project p = ws.getProject(i);
				store_Projects.AppendValues(p.Name, p);
			}
		}
		
		private void fillRefsView()
		{
			store_Refs.Clear();
			for(int i = 0;i < references.Count;i ++) {
				string ref_type;
				string ref_value;
				
				string item = references[i];
				
				// For example, "LOCAL=" followed by a project GUID shows that project's name with
				// type "Project reference", while a GAC entry shows its text after the first '='.
				string[] split_comps = item.Split(new char[] { '=' });
				if(split_comps[0] == "GAC") {
					ref_type = "Shared assembly";
					ref_value = split_comps[1];
				} else if(split_comps[0] == "LOCAL") {
					ref_type = "Project reference";
					ref_value = solManager.Workspace.Controller.Get().Workspace.getProjectRecord(new Guid(split_comps[1])).Name;
				} else if(split_comps[0] == "FILE") {
					ref_type = "External assembly";
					ref_value = split_comps[1];
				} else {
					ref_type = "Unknown";
					ref_value = split_comps[1];
				}
				
				// Column 2 keeps the entry's index in references, which the remove handler uses to
				// delete the matching entries.
				store_Refs.AppendValues(ref_value, ref_type, i);
			}
		}
		
		public bool run()
		{
			refeditdlg.ShowAll();
			int scode = refeditdlg.Run();
			refeditdlg.Hide();
			// Only the Ok response counts as accepted; closing or cancelling returns false.
			return scode == (int)Gtk.ResponseType.Ok;
		}

		public string ReferencesText {
			get {
				string[] refs = new string[references.Count];
				references.CopyTo(refs, 0);
				return String.Join(";", refs);
			}
		}
		
		protected void on_addbutton_clicked(object o, EventArgs args)
		{
			// Page 0 is the GAC list and page 1 the project list; any other page throws.
			if(notebook.Page == 0) {
				Gtk.TreeSelection sel = gacview.Selection;
				Gtk.TreePath[] paths = sel.GetSelectedRows();
				if(paths != null && paths.Length > 0) {	
					foreach(Gtk.TreePath path in paths) {
						Gtk.TreeIter iter;
						if(store_GAC.GetIter(out iter, path)) {
							// The four columns are joined with commas, for example
							// "GAC=name,version,culture,token".
							string refstring = "GAC=" + (string)store_GAC.GetValue(iter, 0) + "," + (string)store_GAC.GetValue(iter, 1) + "," + (string)store_GAC.GetValue(iter, 2) + "," + (string)store_GAC.GetValue(iter, 3);
							// Entries that are already present are not added again, so selecting
							// an existing reference changes nothing.
							if(!references.Contains(refstring)) {
								references.Add(refstring);
							}
						}
					}
				}
				fillRefsView();
			} else if(notebook.Page == 1) {
				Gtk.TreeSelection sel = projview.Selection;
				Gtk.TreePath[] paths = sel.GetSelectedRows();
				if(paths != null && paths.Length > 0) {
					foreach(Gtk.TreePath path in paths) {
						Gtk.TreeIter iter;
						if(store_Projects.GetIter(out iter, path)) {
							// Projects are stored by Id, and fillRefsView later resolves the name
							// from the workspace.
							string refstring = "LOCAL=" + ((Project)store_Projects.GetValue(iter, 1)).Id.ToString();
							if(!references.Contains(refstring)) {
								references.Add(refstring);
							}
						}
					}
				}
				fillRefsView();
			} else
				throw new sol.Exception("Invalid page selected");
		}
	
		protected void on_removebutton_clicked(object o, EventArgs args)
		{
			System.Collections.ArrayList index = new System.Collections.ArrayList();
			
			Gtk.TreeSelection sel = refsview.Selection;
			Gtk.TreePath[] paths = sel.GetSelectedRows();
			if(paths != null && paths.Length > 0) {	
				foreach(Gtk.TreePath path in paths) {
					Gtk.TreeIter iter;
					if(store_Refs.GetIter(out iter, path))
						index.Add(store_Refs.GetValue(iter, 2));
				}
			}
			
			// Indices are removed from highest to lowest so earlier removals do not shift later
			// ones; with 1 and 3 selected, entry 3 goes before entry 1.
			index.Sort();
			for(int i = index.Count - 1; i >= 0;i --)
				references.RemoveAt((int)index[i]);
				
			fillRefsView();
		}
	}
}
