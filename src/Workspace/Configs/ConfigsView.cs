/*
 * Shows a modal dialog where the user ticks one or more configurations and edits their properties,
 * either for the workspace or for every project at once. Ticking a row in configsStore calls
 * updateProperties. That method intersects the property descriptors of the ticked configurations
 * and rebuilds propertiesStore as a tree of category headers and property rows. Each row gets a
 * status icon and colour from getPropertyStatus. Edits from EditorRenderer and the "Clear value"
 * popup go through setPropertyValue for every ticked configuration, then set Changed and rebuild
 * the tree. The expanded branch is remembered in lastExpandedPath and restored after each rebuild.
 */
using System;
using System.Collections;
using System.IO;
using Gtk;
using Gdk;
using sol;
using sol.Types;
using solManager;
using solManager.Workspace.Configs.Editors;
using solManager.Workspace;

namespace solManager.Workspace.Configs
{
	public class View
	{
		/// <summary>
		/// Column indices of propertiesStore; their order must match the column types in
		/// initTreeModel and the argument order of both store_addProperty overloads.
		/// </summary>
		internal enum PropsIndex
		{ Name, Value, IsEditable, 
			BackColor, Description, Icon, Scope,
			DisplayText, TextColor }

		/// <summary>
		/// Stored in the Scope column to say where an edit is written; the top "Workspace
		/// properties" and "Project(s) properties" rows store 0, which is neither member.
		/// </summary>
		public enum LineScope
		{ Project = 1, Workspace = 2}

		/// <summary>
		/// Chosen once in the constructor: Workspace when the controller has no projects, otherwise
		/// Project.
		/// </summary>
		private enum ViewMode
		{ Project, Workspace}

		/// <summary>
		/// Result of getPropertyStatus; updateProperties maps each value to an icon and, for
		/// OkInherited, to a dimmer text colour.
		/// </summary>
		private enum PropertyStatus
		{ Ok, OkMultiple, OkInherited, Warning, InvalidValue}

		[Glade.Widget]
			Dialog configdialog;
		[Glade.Widget]
			TreeView configsView;
		[Glade.Widget]
			TreeView propertiesView;
		[Glade.Widget]
			Label labelDescription;
		[Glade.Widget]
			VPaned vpaneDesc;

		/// <summary>
		/// Columns: 0 ticked flag, 1 name, 2 description, 3 the Configuration object itself.
		/// </summary>
		public ListStore configsStore;
		public TreeStore propertiesStore;
		Controller controller;
		Gdk.Pixbuf icon_Warning, icon_Error, icon_Inherited, icon_Multiple;
		EditorRenderer rendererEditor;
		/// <summary>
		/// String path of the row last expanded by expandFunc, used by expandLastRow to reopen the
		/// same place after propertiesStore is cleared and refilled.
		/// </summary>
		String lastExpandedPath;
		ViewMode viewMode;

		/// <summary>
		/// Backing field for Changed; the setter also keeps the dialog title in step, so assign
		/// through Changed.
		/// </summary>
		Boolean changed = false;

		public View(Controller controller)
		{
			this.controller = controller;

			Glade.XML gxml = new Glade.XML(
				null, Util.GetResourceName ("solManager.Resources.configdialog.glade"), "configdialog", null);

			// Autoconnect fills the fields marked Glade.Widget; every widget use below depends on
			// it running first.
			gxml.Autoconnect(this);

			configdialog.SetSizeRequest (700, 500);
			vpaneDesc.Position = 350;

			//For release use LoadFromResource (directly embedd files)
			icon_Warning = Pixbuf.LoadFromResource(Util.GetResourceName ("solManager.Resources.icon_warning_16.png"));
			icon_Error = Pixbuf.LoadFromResource(Util.GetResourceName ("solManager.Resources.icon_stop_16.png"));
			icon_Inherited = Pixbuf.LoadFromResource(Util.GetResourceName ("solManager.Resources.icon_inherited_16.png"));
			icon_Multiple = Pixbuf.LoadFromResource(Util.GetResourceName ("solManager.Resources.icon_multiple_16.png"));

			// Both stores must exist before they are assigned as models below.
			initTreeModel();
			initColumns();
			
			configsView.Model = configsStore;
			propertiesView.Model = propertiesStore;
			propertiesView.Realize();	// the row colours come from the realized style

			propertiesView.ButtonPressEvent += new ButtonPressEventHandler(propertiesView_ButtonPressEvent);
			propertiesView.FixedHeightMode = true;

			// With no projects there is nothing to edit at project scope, so the dialog starts in
			// Workspace mode.
			if (controller.Projects.Length == 0){
				viewMode = ViewMode.Workspace;
			}
			else{//Default is project
				viewMode = ViewMode.Project;
			}
			// Every configuration is listed unticked, so the properties tree stays empty until
			// setInitialConfigs or a toggle calls updateProperties.
			updateConfigsList();
		}

		private void initTreeModel()
		{//First pass: use static model with 9 params, instead of overriding TreeModel interface
			// Column types match the configsStore layout: ticked flag, name, description,
			// Configuration.
			configsStore = new ListStore(typeof (bool), typeof(string), typeof(string), typeof(Configuration));
			/*name, val, propertyiseditable, backgroundcolor, propertydescription, icon, scope index, display, text color*/
			propertiesStore = new TreeStore(
				typeof(string), typeof(string), typeof(bool), typeof(Gdk.Color),
				typeof(PropertyDesc), typeof(Pixbuf), typeof(LineScope), typeof(string), typeof(Gdk.Color)
				);
		}

		/// <summary>
		/// Appends a top-level row; the arguments are stored in PropsIndex order.
		/// </summary>
		private TreeIter store_addProperty(string name, string val, bool isEditable, Gdk.Color backColor,
		                                   PropertyDesc pDesc, Pixbuf icon, LineScope scope, string displayText, Gdk.Color textColor)
		{
			return propertiesStore.AppendValues(name, val, isEditable, backColor, pDesc, icon, scope, displayText, textColor);
		}

		/// <summary>
		/// Same as the overload above but appends the row as the last child of iter.
		/// </summary>
		private TreeIter store_addProperty(TreeIter iter, string name, string val, bool isEditable, Gdk.Color backColor,
                                   PropertyDesc pDesc, Pixbuf icon, LineScope scope, string displayText, Gdk.Color textColor)
		{
			return propertiesStore.AppendValues(iter, name, val, isEditable, backColor, pDesc, icon, scope, displayText, textColor);
		}

		private void initColumns()
		{
			/*CheckBox column and the (name+desc) of confgs*/
			CellRendererText cell2;
			CellRendererToggle cellTgl = new CellRendererToggle();
			cell2 = new CellRendererText();
			TreeViewColumn col1 = new TreeViewColumn();
			col1.Title = "";
			col1.PackStart(cellTgl, false);
			cellTgl.Toggled += onConfigs_Toggles;
			cellTgl.Activatable = true;
			cell2.SizePoints = 9;
			// The checkbox reads and shows column 0 of configsStore; the toggle handler writes
			// that column back.
			col1.AddAttribute(cellTgl, "active", 0);
			configsView.AppendColumn(col1);

			cell2 = new CellRendererText();
			cell2.SizePoints = 9;
			TreeViewColumn columnConfigName = new TreeViewColumn();
			columnConfigName.Title = "Name";
			columnConfigName.PackStart(cell2, true);
			columnConfigName.AddAttribute(cell2, "text", 1);
			configsView.AppendColumn (columnConfigName);

			cell2 = new CellRendererText();
			cell2.SizePoints = 9;

			col1 = new TreeViewColumn("Description", cell2, "text", 2);
			configsView.AppendColumn (col1);

			/*Properties column*/
			cell2 = new CellRendererText();
			cell2.SizePoints = 9;
			TreeViewColumn columnName = new TreeViewColumn();
			columnName.Title = "Name";
			columnName.PackStart(cell2, true);
			columnName.AddAttribute(cell2, "text", (int)PropsIndex.Name);
			columnName.AddAttribute(cell2, "cell-background-gdk", (int)PropsIndex.BackColor);
			propertiesView.AppendColumn (columnName);

			// The editor renderer gets this view so it can reach the property data; its Edited
			// event is the only path by which typed values reach setPropertyValue.
			rendererEditor = new EditorRenderer(this);
			CellRendererPixbuf rendererOk = new CellRendererPixbuf();
			rendererEditor.SizePoints = 9;
			rendererEditor.Editable = true;
			rendererEditor.Edited += new EditorRenderer.EditedHandler(rendererEditor_Edited);
			TreeViewColumn columnValue = new TreeViewColumn();
			columnValue.PackStart(rendererOk, false);
			columnValue.PackStart(rendererEditor, true);
			columnValue.MaxWidth = 0;
			// The cell shows DisplayText, not Value; for project-scope rows that is
			// getInheritedPropertyValue, so an empty project value shows the workspace value it
			// falls back to.
			columnValue.AddAttribute(rendererEditor, "text", (int)PropsIndex.DisplayText);
			columnValue.AddAttribute(rendererEditor, "editable", (int)PropsIndex.IsEditable);
			columnValue.AddAttribute(rendererEditor, "cell-background-gdk", (int)PropsIndex.BackColor);
			columnValue.AddAttribute(rendererEditor, "foreground-gdk", (int)PropsIndex.TextColor);
			columnValue.AddAttribute(rendererOk, "cell-background-gdk", (int)PropsIndex.BackColor);
			// The status icon is packed before the text, so it appears to the left of the value.
			columnValue.AddAttribute(rendererOk, "pixbuf", (int)PropsIndex.Icon);

			propertiesView.AppendColumn (columnValue);
		}

		/// <summary>
		/// Ticks a row only when its name equals one of configNames exactly, and unticks all the
		/// others; for example, names {"Debug"} tick only a row named "Debug". The tree is rebuilt
		/// only if the list has at least one row.
		/// </summary>
		public void setInitialConfigs(string[] configNames)
		{//configNames are the names of the configs that should be selected as active
			TreeIter iter;
			if (configsStore.GetIterFirst (out iter)) {
				do{
					string cname = (string)configsStore.GetValue(iter, 1);
					
					bool isActive = false;
					for (int i=0; i< configNames.Length; i++){
						if (configNames[i] == cname){
							isActive = true;
							break;
						}
					}
					configsStore.SetValue(iter, 0, isActive);
				}while (configsStore.IterNext(ref iter) );
				updateProperties();
			}
		}

		/// <summary>
		/// Clearing resets every ticked flag to false; the properties tree is not rebuilt here.
		/// </summary>
		public void updateConfigsList()
		{
			configsStore.Clear ();

			Configuration[] cfgList = controller.Configs;

			for (int i=0; i< cfgList.Length; i++){
				configsStore.AppendValues(false, cfgList[i].Name, cfgList[i].Info.Description, cfgList[i]);
			}			
		}

		/// <summary>
		/// If called by the user, always use the Changed's setter instead of the data field, this setter will update the dialog's
		/// title...
		/// </summary>
		public Boolean Changed {
			get {
				return this.changed;
			}
			set{
				changed = value;
				if (changed){
					configdialog.Title = "Manage configurations (*)";
				}
				else{
					configdialog.Title = "Manage configurations";
				}
			}
		}

		public void Run()
		{
			// Reset before showing so the title and the flag reflect only edits made in this run.
			Changed = false;
			
			configdialog.ShowAll();
			// Blocks until the dialog responds; Hide rather than Destroy keeps the widgets so Run
			// can be called again on the same View.
			configdialog.Run();
			configdialog.Hide();
		}

		/* -- Control Connections --*/
        protected void onConfigs_Toggles(object o, ToggledArgs args) 
		{
			TreeIter iter;
			// Flips the ticked flag of the clicked configuration and rebuilds the tree, because
			// the shown properties are the intersection over all ticked rows.
			if (configsStore.GetIterFromString(out iter, args.Path)){
				bool isActive = (bool)configsStore.GetValue(iter, 0);
				configsStore.SetValue(iter, 0, !isActive);
				updateProperties();
			}
		}

		/// <summary>
		/// Reads the name, scope and descriptor back from the edited row and writes the new text to
		/// every ticked configuration at that scope. Value and status are compared before and after
		/// the write, so re-entering the current text leaves Changed untouched. The tree is rebuilt
		/// either way.
		/// </summary>
		private void rendererEditor_Edited (object o, solManager.Workspace.Configs.Editors.EditorRenderer.EditedArgs args)
		{
			TreeIter iter;
			// Cancelled edits and rows that no longer exist are ignored.
			if (propertiesStore.GetIter (out iter, new TreePath(args.Path) )
			    && !args.IsCancelled )			    
			{
				String propName = (string) propertiesStore.GetValue(iter, (int) PropsIndex.Name);
				LineScope valueScope = (LineScope) propertiesStore.GetValue(iter, (int) PropsIndex.Scope);
				PropertyDesc desc = (PropertyDesc) propertiesStore.GetValue(iter, (int) PropsIndex.Description);

				string oldVal = getPropertyValue(propName, valueScope);
				PropertyStatus oldStatus = getPropertyStatus(propName, desc);


				setPropertyValue(propName, args.NewText, valueScope);
				
				string newVal = getPropertyValue(propName, valueScope);
				PropertyStatus newStatus = getPropertyStatus(propName, desc);

				if ( (oldVal != newVal) || (oldStatus != newStatus) )
				{
					Changed = true;
				}
				updateProperties();
			}
		}

		/// <summary>
		/// ConnectBefore runs this before the TreeView's own button handling, so the description,
		/// expansion and selection are set before the default handler and before the popup acts on
		/// the selection.
		/// </summary>
		[GLib.ConnectBefore]
		private void propertiesView_ButtonPressEvent(object o, ButtonPressEventArgs args)
		{
			TreeIter iter;
			int row_x = (int) args.Event.X;
			int row_y = (int) args.Event.Y;

			TreePath treepath;
			TreeViewColumn col;
			propertiesView.GetPathAtPos(row_x, row_y, out treepath, out col);
			if (propertiesStore.GetIter(out iter, treepath) )
			{
				propertiesView.ScrollToCell(treepath, null,false,0,0);
				// Header rows store a null descriptor, so clicking one clears the description
				// label.
				PropertyDesc desc = propertiesStore.GetValue(iter, (int)PropsIndex.Description) as PropertyDesc;
				if (desc != null){
					labelDescription.Text = desc.Description;
				}else{
					labelDescription.Text = "";
				}
				// Expands the clicked row's branch and collapses all the others; see expandFunc.
				expandRow(iter);
				// The popup's "Clear value" acts on the selection, so the clicked row must be
				// selected before the menu appears.
				propertiesView.Selection.SelectPath (treepath);
			}

			/*Configure right button behavior*/
			if (args.Event.Button == 3){
				Menu menu= new Menu();
				MenuItem menuItem = new MenuItem("Clear value");
				menuItem.Activated += new EventHandler(onPopupMenu_clear);
				menu.Append(menuItem);
				menu.SelectionDone += delegate { menu.Destroy(); };
				menu.ShowAll();
				menu.Popup();
			}
		}

		/// <summary>
		/// Writes an empty string at each selected property row's own scope. Changed is set for
		/// every such row even when it was already empty, unlike rendererEditor_Edited.
		/// </summary>
		protected void onPopupMenu_clear(object o, EventArgs evt){
			TreePath[] treepathList = propertiesView.Selection.GetSelectedRows ();
			TreeIter iter;
			PropertyDesc desc;
			string propName;
			LineScope scope;
			foreach (TreePath treepath in treepathList ){
				if (propertiesStore.GetIter(out iter, treepath) ){
					desc = propertiesStore.GetValue(iter, (int)PropsIndex.Description) as PropertyDesc;
					if (desc != null){ //Not a header row
						propName = (string) propertiesStore.GetValue(iter, (int) PropsIndex.Name);
						scope = (LineScope) propertiesStore.GetValue(iter, (int) PropsIndex.Scope);
						setPropertyValue(propName, "", scope);
						Changed = true;
					}
				}
			}
			updateProperties();
		}


		/* -- End of Control Connections --*/
		/*===================*/
		/*===================*/
		/*Other Procedures and Functions*/
		/* Configuration selection*/
		public string[] getActiveConfigNames(){
			// Names are taken from the Configuration object in column 3, in list order, so the
			// result matches what setInitialConfigs compares against column 1 only while the two
			// agree.
			ArrayList activeConfigs = new ArrayList();
			TreeIter iter;
			if (configsStore.GetIterFirst(out iter))
			do{
				bool isActive = (bool) configsStore.GetValue(iter, 0);
				if (isActive){
					Configuration cfg = (Configuration) configsStore.GetValue(iter, 3);
					activeConfigs.Add( cfg.Name );
				}
			}while (configsStore.IterNext(ref iter) );

			return (string[]) activeConfigs.ToArray(typeof(string) );
		}

		/* Properties management*/
		private PropertyStatus getPropertyStatus(string[] configNames, string propertyName, PropertyDesc desc)
		{/*First we search for conflicts in Projs, if projs are different, then a warning/error
		   conflict should be returned*/

			ArrayList projValues = new ArrayList();
			string propValue;
			{
				// Gathers one value per project per configuration, looping over projects first;
				// with no projects the list stays empty.
				foreach (Project proj in controller.Projects)
					foreach (String configName in configNames) {
						propValue = proj.getConfigProperties (configName).GetProperty (propertyName);
						projValues.Add (propValue);
					}
			}

			// Workspace pass: an empty value in any configuration gives InvalidValue and stops,
			// unless the descriptor allows empty. Differing non-empty values give OkMultiple; for
			// example, "x" in one configuration and "y" in another.
			PropertyStatus retStatus = PropertyStatus.Ok;
			{//ws values
				string firstValue = null, wsValue;
				foreach (String configName in configNames) {
					wsValue = controller.Workspace.getConfigProperties (configName).GetProperty (propertyName);
					if (wsValue == null || wsValue.Length == 0) {
						if (!desc.CanBeEmpty) {
							retStatus = PropertyStatus.InvalidValue;
							break;
						}
						continue;
					}
					if (firstValue == null) {
						firstValue = wsValue;
					}
					if (retStatus != PropertyStatus.InvalidValue && firstValue != wsValue) {
						retStatus = PropertyStatus.OkMultiple;
					}
				}
			}

			// Project pass: with no project values the workspace status is final. Otherwise the
			// result starts at Ok and the workspace status is consulted only for empty project
			// values. For example, values "x" then "" give Ok after "x", then OkMultiple because
			// an earlier non-empty value exists.
			PropertyStatus finalStatus = PropertyStatus.Ok;
			{ //compare with proj values
				string firstValue = null;
				if (projValues.Count == 0)
					finalStatus = retStatus;
				foreach (string val in projValues) {
					if (val == null || val.Length == 0) {
						//We could be either empty or inherited
						if (firstValue == null || firstValue == "") {
							if (retStatus == PropertyStatus.Ok || retStatus == PropertyStatus.OkMultiple) {
								finalStatus = PropertyStatus.OkInherited;
							}
						}
						if (!desc.CanBeEmpty) {
							if (retStatus == PropertyStatus.InvalidValue) {
								finalStatus = PropertyStatus.InvalidValue;
								break;
							}
							else
								finalStatus = PropertyStatus.OkInherited;
						}
						if (firstValue != null) {
							if (finalStatus == PropertyStatus.Ok || finalStatus == PropertyStatus.OkInherited) {
								//We now that firstValue isn't empty..
								if (firstValue != "")
									finalStatus = PropertyStatus.OkMultiple;
							}
						}
						if (firstValue == null) {
							firstValue = "";
						}
						continue;
					}


					if (firstValue == null) {
						firstValue = val;
					}
					/*if desc.Type is relativeFilePath*/
					if (desc.Type.IsSubclassOf (typeof(RelativeFilePath))) {
						// Such a value that is rooted after conversion to a system path gives
						// Warning. The later OkMultiple step replaces only Ok, so differing
						// non-empty values that follow keep Warning.
						string filesystemRelativePath = Util.ConvertToSystemPath (val);
						if (Path.IsPathRooted (filesystemRelativePath)) {
							finalStatus = PropertyStatus.Warning;
						}
					}
					if (val != firstValue && finalStatus == PropertyStatus.Ok) {
						finalStatus = PropertyStatus.OkMultiple;
					}
				}
				return finalStatus;
			}
		}

		/// <summary>
		/// Returns the single value shared by all given configurations; for Project scope the
		/// configurations are checked in every project. A null value, or two values that differ,
		/// returns "" at once; for example, "a","a" gives "a" and "a","b" gives "". With no
		/// configurations, or no projects at Project scope, the result is null.
		/// </summary>
		public string getPropertyValue(
		                               string[] configNames, string propertyName, LineScope scope)
		{
			string retVal = null;
			if (scope == LineScope.Project) {
				foreach (Project proj in controller.Projects) {
					foreach (String configName in configNames) {
						string propValue = proj.getConfigProperties (configName).GetProperty (propertyName);
						if (propValue == null) {
							return "";
						}
						if (retVal == null) {
							retVal = propValue;
						} else if (retVal.Equals (propValue) == false) {
							return "";
						}
					}
				}

				return retVal;
			} else {
				foreach (String configName in configNames) {
					string propValue = controller.Workspace.getConfigProperties (configName).GetProperty (propertyName);
					if (propValue == null) {
						return "";
					}
					if (retVal == null) {
						retVal = propValue;
					} else if (retVal.Equals (propValue) == false) {
						return "";
					}
				}
				return retVal;
			}
		}

		/// <summary>
		/// Returns the value the user effectively sees: project values first, with empty treated as
		/// unset, then the workspace values if no project value is set. For example, projects all
		/// empty and workspace "w" give "w". Differing values give "&lt;&lt;multiple
		/// values&gt;&gt;". This is order dependent: "x" then empty is multiple, while empty then
		/// "x" gives "x".
		/// </summary>
		public string getInheritedPropertyValue(string[] configNames, string propertyName){
			string retVal = null;
			//first try to get inherited the project level
			foreach (Project proj in controller.Projects) {
				foreach (String configName in configNames) {
					string propValue = proj.getConfigProperties (configName).GetProperty (propertyName);
					if (propValue != null && propValue.Length == 0) {
						propValue = null;
					}
					if (retVal == null) {
						retVal = propValue;
					} else if (retVal.Equals (propValue) == false) {
						return "<<multiple values>>";
					}
				}
			}

			//if project value is null or empty, then get it from workspace directly
			if (retVal == null || retVal.Length == 0) {
				foreach (string configName in configNames) {
					string propValue = controller.Workspace.getConfigProperties (configName).GetProperty (propertyName);
					if (propValue == null) {
						propValue = "";
					}
					if (retVal == null) {
						retVal = propValue;
					} else if (retVal.Equals (propValue) == false) {
						return "<<multiple values>>";
					}
				}
			}

			// Reached only when there are no configurations to read.
			if (retVal == null) {
				return "";
			}

			return retVal;
		}

		/// <summary>
		/// This and the next two overloads re-read the ticked configurations from configsStore on
		/// each call.
		/// </summary>
		private PropertyStatus getPropertyStatus(string propertyName, PropertyDesc desc)
		{
			return getPropertyStatus(this.getActiveConfigNames(), propertyName, desc);
		}

		public string getPropertyValue(string propertyName, LineScope scope)
		{
			return getPropertyValue(this.getActiveConfigNames(), propertyName, scope);
		}

		public string getInheritedPropertyValue(string propertyName){
			return getInheritedPropertyValue(getActiveConfigNames(), propertyName);
		}

		/// <summary>
		/// Project scope writes the value into every project for each configuration; Workspace
		/// scope writes it only to the workspace. Any other scope value, such as the 0 stored on
		/// top header rows, writes nothing.
		/// </summary>
		public void setPropertyValue(string[] configNames, string propertyName, string propertyVal, LineScope scope)
		{
			if (scope == LineScope.Project) {
				foreach (Project proj in controller.Projects) {
					foreach (String configName in configNames) {
						proj.getConfigProperties (configName).SetProperty (propertyName, propertyVal);
					}
				}
			} else if (scope == LineScope.Workspace) {
				foreach (string configName in configNames) {
					controller.Workspace.getConfigProperties (configName).SetProperty (propertyName, propertyVal);
				}
			}
		}

		public void setPropertyValue(string propertyName, string propertyVal, LineScope scope)
		{
			setPropertyValue(this.getActiveConfigNames(), propertyName, propertyVal, scope);
		}

		public void updateProperties()
		{
			propertiesStore.Clear ();

			//Compute the intersection of the properties collections
			TreeIter iter;
			
			// Holds the descriptors present in every ticked configuration: a copy of the first
			// one's properties, filtered by each later one. With nothing ticked it stays empty.
			Map commonProperties = new Map();
			bool firstEntryFound = true;
			if (configsStore.GetIterFirst(out iter))
			do{
				bool isActive = (bool) configsStore.GetValue(iter, 0);
				if (isActive){
					Configuration config = (Configuration) configsStore.GetValue(iter, 3);
					if (firstEntryFound){
						config.Properties.CopyTo(ref commonProperties);
						firstEntryFound = false;
					}else{
						// i advances only when the entry is kept, because RemoveAt shifts the next
						// entry into position i.
						for (int i=0; i<commonProperties.Count; ){
							if (config.Properties.ContainsKey(commonProperties.getKey(i)) == false){
								commonProperties.RemoveAt(i);
							}else{
								i++;
							}
						}
					}
				}
			}while (configsStore.IterNext(ref iter) );

			// In Project mode, properties scoped to the workspace are not shown at all.
			if (viewMode == ViewMode.Project){
				for (int i=0; i<commonProperties.Count; ){
					PropertyDesc desc = (PropertyDesc) commonProperties.getValue(i);
					if (desc.Scope == PropertyScope.Workspace)
						commonProperties.RemoveAt(i);
					else
						i++;
				}
			}

			Hashtable header2TreeStoreEntry = new Hashtable();
			TreeIter wsTreeIter; 
			TreeIter projTreeIter;
			
			// On the just-cleared store these iters are not valid rows; they are replaced in
			// Workspace mode and used as parents only in that mode.
			propertiesStore.GetIterFirst(out wsTreeIter);
			propertiesStore.GetIterFirst(out projTreeIter);
			if (viewMode == ViewMode.Workspace ){ //Two top rows: ws-properties and project-properties
				wsTreeIter = store_addProperty("Workspace properties", "", false, propertiesView.Style.DarkColors[0], null, null,
				                               0,"", propertiesView.Style.TextColors[0]);
				projTreeIter = store_addProperty("Project(s) properties", "", false, propertiesView.Style.DarkColors[0], 
				                                 null, null, 0, "", propertiesView.Style.TextColors[0]);
			}

			// One header per category, created before any property row, in the order categories
			// first appear; categories whose properties are all hidden still get an empty header.
			int count = commonProperties.Count;
			/*First of all, add headers */
			for (int i=0; i< count; i++){
				PropertyDesc desc = (PropertyDesc) commonProperties.getValue(i);
				string category = desc.Category;
				if (!header2TreeStoreEntry.ContainsKey(category)){
					TreeIter newiter;
					if (viewMode == ViewMode.Workspace){
						newiter = store_addProperty(projTreeIter, category, "", false, propertiesView.Style.MidColors[0],
						                            null, null, LineScope.Project, "", propertiesView.Style.TextColors[0]);
					}else{
						newiter = store_addProperty(category, "", false, propertiesView.Style.MidColors[0], 
						                            null, null, LineScope.Project, "", propertiesView.Style.TextColors[0]);
					}
					header2TreeStoreEntry[category] = newiter;
				}
			}
			for (int i=0; i<count; i++){
				string pName = (string) commonProperties.getKey(i);
				PropertyDesc pDesc = (PropertyDesc) commonProperties.getValue(i);
				TreeIter parentIter = (TreeIter) header2TreeStoreEntry[pDesc.Category];

				/*Calculate pixbuf icon*/
				PropertyStatus status = getPropertyStatus(pName, pDesc);
				// Status is computed for hidden properties too but not used for them.
				if (! pDesc.IsHidden ){
					Pixbuf icon = null;
					Gdk.Color color = propertiesView.Style.TextColors[0];
					switch (status){
					case PropertyStatus.Ok: icon = null;break;
					case PropertyStatus.OkInherited : 
						color = propertiesView.Style.MidColors[0];
						icon = icon_Inherited; break;
					case PropertyStatus.OkMultiple: icon = icon_Multiple; break;
					case PropertyStatus.Warning : icon = icon_Warning; break;
					case PropertyStatus.InvalidValue : icon = icon_Error; break;
					}
					// Properties not scoped to the workspace get one row at the view's scope. In
					// Workspace mode, workspace-scoped ones go under the "Workspace properties"
					// row and show their own value as display text.
					LineScope scope = (viewMode == ViewMode.Workspace)? LineScope.Workspace : LineScope.Project;
					if (pDesc.Scope != PropertyScope.Workspace)
						store_addProperty(parentIter, (string) commonProperties.getKey(i),
						                  getPropertyValue(pName, scope),
						                  !pDesc.IsReadOnly, propertiesView.Style.LightColors[0],
						                  pDesc, icon, scope, getInheritedPropertyValue(pName), color);
					if (viewMode == ViewMode.Workspace && pDesc.Scope == PropertyScope.Workspace){
						store_addProperty(wsTreeIter, (string) commonProperties.getKey(i),
						                  getPropertyValue(pName, LineScope.Workspace),
						                  !pDesc.IsReadOnly, propertiesView.Style.LightColors[0],
						                  pDesc, icon, LineScope.Workspace, 
						                  getPropertyValue(pName, LineScope.Workspace), color);
					}
				}
			}
			// Reopens the branch that was expanded before the rebuild, found by its path string.
			expandLastRow();
		}

		/// <summary>
		/// Walks the siblings from current at one depth. At the target's depth it expands only the
		/// target and collapses the rest; at shallower depths it expands the target's ancestor,
		/// recurses into its children, and collapses the other rows. So exactly one branch ends up
		/// open, and its path is recorded.
		/// </summary>
		private void expandFunc(int depth, TreeIter target, TreeIter current){
			while (true){
				if (propertiesStore.IterDepth(target) == depth) {
					TreePath path1 = propertiesStore.GetPath (current),
					path2 = propertiesStore.GetPath (target);
					if (path1.Compare (path2) == 0) {
						propertiesView.ExpandRow (path1, false);
						lastExpandedPath = propertiesStore.GetStringFromIter (current);
					} else {
						propertiesView.CollapseRow (path1);
					}
				} else {
					TreePath path = propertiesStore.GetPath (current);
					if (propertiesStore.IsAncestor (current, target)) {
						propertiesView.ExpandRow (path, false);
						TreeIter children;
						propertiesStore.IterChildren (out children, current);
						expandFunc (depth + 1, target, children);
					} else {
						propertiesView.CollapseRow (path);
					}
				}
				if (!propertiesStore.IterNext (ref current)){
					break;
				}
			}
		}

		/// <summary>
		/// A clicked header is expanded itself; a clicked property row expands its parent header,
		/// so the branch containing the click stays open.
		/// </summary>
		private void expandRow(TreeIter node){
			TreeIter targetNode;
			if (propertiesStore.IterHasChild(node)){
				targetNode = node;
			}else{
				propertiesStore.IterParent(out targetNode, node);
			}
			TreeIter iter;
			propertiesStore.GetIterFirst(out iter);
			expandFunc(0, targetNode, iter);
		}
		
		/// <summary>
		/// Only a path string is kept, so after a rebuild that changes the tree's shape it may
		/// reopen a different row at the same position.
		/// </summary>
		private void expandLastRow(){
			TreeIter iter;
			if ((propertiesStore.GetIterFromString (out iter, lastExpandedPath))
			    && propertiesStore.IterIsValid (iter)) {
				TreeIter init;
				propertiesStore.GetIterFirst (out init);
				expandFunc (0, iter, init);
			}
		}
	}
}
