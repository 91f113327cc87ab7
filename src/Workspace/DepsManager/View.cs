/*
 * Lets the user pick a project in a combo box and tick which other workspace projects it depends
 * on. Selecting a project sets currentProject and refreshes every list row. A row is ticked if it
 * is a dependency, and disabled and struck through if it is the selected project itself or depends
 * on it. Toggling a row adds or removes the dependency by Id in the workspace's record for
 * currentProject and sets the changed flag. setActiveProject must have selected a project before
 * toggles work, since currentProject is set only by the combo handler.
 */
using System;

using Glade;
using Gtk;

using sol;
using solManager;

namespace solManager.Workspace.DepsManager
{
	public class View
	{
		[Widget] private Dialog depsdialog;
		[Widget] private ComboBox comboboxProject;
		[Widget] private TreeView treeviewProjects;
		private ListStore comboStore;
		private ListStore listStore;

		private sol.Workspace workspace;
		private sol.Project currentProject;
		
		private bool changed;

		public View(sol.Workspace workspace)
		{
			changed = false;
			this.workspace = workspace;
			
			Glade.XML gxml = new Glade.XML(null, Util.GetResourceName ("solManager.Resources.DepsDialog.depsdialog.glade"), "depsdialog", null);

			gxml.Autoconnect(this);
   			
			initComboModel();
			initComboRenderer();
			
			initListModel();
			initListRenderer();
			
			fillProjects();
		}
		
		#region Initialization stuff
		///<summary>Initialize a liststore object to model the project combobox.</summary>
		private void initComboModel() {
			this.comboStore = new ListStore(typeof(string), typeof(sol.Project));
			this.comboboxProject.Clear();
			this.comboboxProject.Model = this.comboStore;
		}
		
		///<summary>Initialize a cellrenderer for the project combobox.</summary>
		private void initComboRenderer() {
			CellRendererText ct = new CellRendererText();
			comboboxProject.PackStart(ct, true);
			comboboxProject.AddAttribute(ct, "text", 0);
			comboboxProject.Changed += new EventHandler(comboboxProject_Changed);
		}
		
		///<summary>Initialize a liststore to model the treeview renderer.</summary>
		private void initListModel() {
			// Columns: 0 name, 1 project, 2 ticked as dependency, 3 toggle enabled, 4 name struck
			// through, which is always the opposite of column 3 after a refresh.
			this.listStore = new ListStore(
					typeof(string), 	
					typeof(sol.Project),
					typeof(bool), 
					typeof(bool),
					typeof(bool)
			);		
			this.treeviewProjects.Model = this.listStore;
		}

		private void initListRenderer() {
			CellRendererToggle tr = new CellRendererToggle();
			CellRendererText ct = new CellRendererText();
			
			
			TreeViewColumn col = new TreeViewColumn();
			col.Title = "";
			col.PackStart(tr, false);
			tr.Toggled += new ToggledHandler(cellRendererToggle_Toggled);
			col.AddAttribute(tr, "active", 2);
			col.AddAttribute(tr, "activatable", 3);
			treeviewProjects.AppendColumn(col);

			col = new TreeViewColumn();
			col.Title = "Project";
			col.PackStart(ct, true);
			col.AddAttribute(ct, "text", 0);
			col.AddAttribute(ct, "strikethrough", 4);
			treeviewProjects.AppendColumn(col);
		}
		#endregion
		
		#region Properties
		
		public Boolean Changed {
			get { return this.changed; }
		}	
		#endregion
		
		#region Liststore filling methods
		private void fillProjects() {
			for (int i=0,c=workspace.NumProjects ; i<c; i++) {
				sol.Project p = workspace.getProject (i);
                comboStore.AppendValues(p.Name, p);
				// Rows start unticked and enabled; the real values come from
				// comboboxProject_Changed.
				listStore.AppendValues(p.Name, p, false, true, false);
			}
		}
		#endregion
		
		#region User functions
		/// <summary>
		/// Finds the position of the matching project by walking the combo rows in order and
		/// counting. The combo is changed only when its index differs, because the assignment
		/// raises Changed, and that handler does the list refresh.
		/// </summary>
		public void setActiveProject(sol.Project project) {
			int cnt = 0;
			TreeIter iter;
			
			if (comboStore.GetIterFirst(out iter)) {
				do {
					sol.Project tmpproject = (sol.Project) comboStore.GetValue(iter, 1);
					if (tmpproject.Equals(project)) {
						break;
					}
					cnt++;		
				} while (comboStore.IterNext(ref iter));

				
				if (comboboxProject.Active != cnt) {
					//this should trigger a liststore update.
					comboboxProject.Active = cnt;
				}
			}
		}
		#endregion
		
		public void run() {
			depsdialog.ShowAll();
			depsdialog.Run();
			depsdialog.Hide();
		}
		
		#region Callbacks
		/// <summary>
		/// Adds or removes the clicked project as a dependency of currentProject and flips the
		/// tick. The enabled and struck-through columns are not recomputed here, so they reflect
		/// the dependencies at the last combo change.
		/// </summary>
		private void cellRendererToggle_Toggled(object o, ToggledArgs args) {
			TreeIter iter;
			
			//ok, we need to add or remove a dependency

			if (listStore.GetIterFromString(out iter, args.Path)) {
				this.changed = true;
				sol.Project dependency = (sol.Project) listStore.GetValue(iter, 1);
				bool old = (bool) listStore.GetValue(iter, 2);
				if (old) {
					//we already have the dependency, remove it.
					sol.Workspace.ProjectRecord pr = workspace.getProjectRecord(currentProject);
					pr.removeDependancy(dependency.Id);
				} else {
					//we don't have the dependency yet, add it.
					sol.Workspace.ProjectRecord pr = workspace.getProjectRecord(currentProject);
					pr.addDependancy(dependency.Id);
				}
				listStore.SetValue(iter, 2, !old);

			}
		}
		
		/// <summary>
		/// Recomputes every list row for the newly selected project.
		/// </summary>
		private void comboboxProject_Changed(object sender, EventArgs e) {
			TreeIter cmbiter;
			
			if (comboboxProject.GetActiveIter(out cmbiter)) {
				sol.Project selected_proj = (sol.Project) comboStore.GetValue(cmbiter, 1);

				currentProject = selected_proj;
				
				TreeIter iter;
				if (listStore.GetIterFirst(out iter)) {
					do {
						bool isDependency = false;
						bool allowDependency = true;
						sol.Project other = (sol.Project) listStore.GetValue(iter, 1);
						
						// A project already listed as a dependency stays enabled so it can be
						// removed; the cycle test below is checked only for the other rows.
						if (workspace.IsDependsOn(selected_proj, other, false)) {
							isDependency = true;
						}
						else if (other.Equals(selected_proj) || workspace.IsDependsOn(other, selected_proj, true))
						{
							allowDependency = false;
						}

						
						
						//other is a dependency, mark it as such
						listStore.SetValue(iter, 2, isDependency);
						
						//weed out cyclic dependencies
						listStore.SetValue(iter, 3, allowDependency);
						listStore.SetValue(iter, 4, !allowDependency);
					}while(listStore.IterNext(ref iter));
				}
			}
		}
		#endregion
	}
}
