using System;
using System.Collections;
using System.Text;

using GLib;
using Glade;
using Gtk;

using solManager.Utils;
using solManager.Workspace.PropsView;


namespace solManager.Workspace
{
	/// <summary>
	/// Summary description for WorkspaceView.
	/// </summary>
	public class View
	{
		#region View GUI
		
		// Main window
		[Widget] Gtk.Window workspaceView;
		
		// Solution tree view and popup menu
		[Widget] Gtk.TreeView treeview;
		
		// Item properties
		[Widget] Gtk.TreeView itempropsview;
		private PropsViewRenderer rendererProps;
		
		// Active configuration combobox
		[Widget] Gtk.ComboBox		comboboxActiveCfg;
		private Gtk.ListStore		storeActiveCfg;
		
		[Widget] Gtk.VPaned vpaned1;
		
		[Widget] MenuItem menuitem_Save;
		[Widget] MenuItem menuitem_SaveAs;
		[Widget] MenuItem menuitem_OpenRecent;
		[Widget] MenuItem menuitem_Close;
		[Widget] MenuItem menuitem_Projects;
		
		[Widget] ToolButton toolbutton3;
		[Widget] ToolButton toolbutton4;
		[Widget] ToolButton toolbutton5;
		
        #endregion
		
		#region Other fields
		private Controller	controller;
		private Gdk.Pixbuf[]	treeViewIcons;
        #endregion
		
		#region Singleton constructor
		static private View instance;
		
		static public View Get()
		{
			return instance;
		}
		#endregion

		static public Gtk.Window GetMainWindow()
		{
			return instance.workspaceView;
		}

		#region TreeStores
		private Gtk.TreeStore	treeStore;
		private Gtk.ListStore	itemPropsStore;
		#endregion
	
		// References to nodes in treeStore
		Hashtable		treeItems_ref;
		bool			bUpdatingViewConfigs = false;
		
		#region Initialization
		public View(Controller controller)
		{
			// Set before anything else so Get and GetMainWindow return this view while it is being
			// built.
			instance = this;
			
			Glade.XML gladeXML = new Glade.XML(null, sol.Util.GetResourceName( "solManager.Resources.workspaceview.glade"), "workspaceView", null);
			// Binds the [Widget] fields and on_* handlers from the Glade file; the fields stay
			// null until this runs.
			gladeXML.Autoconnect(this);
			this.controller = controller;
			
			// Tree view to display solution structure
			treeStore = new Gtk.TreeStore(typeof(Gdk.Pixbuf),
				typeof(string), typeof(string), typeof(object), typeof(int));
			
			// Columns: 0 icon, 1 shown name, 2 path text, 3 model object, 4 Pango weight.
			// Selection, popups and properties all read the object in column 3.
			treeview.Model = treeStore;
			treeview.CanFocus = true;

			treeview.ButtonPressEvent += new Gtk.ButtonPressEventHandler(treeview_ButtonPressEvent);

			treeview.Selection.Mode = Gtk.SelectionMode.Multiple;
			treeview.Selection.SelectFunction = new Gtk.TreeSelectionFunc(selectionFunction);
			
			// Get saved position/size and restore them
			restoreState();
			
			// After restoring means move/resize
			workspaceView.ShowAll();

			initTreeColumns();
			initItemPropsStore();
			initItemPropsView();
			initComboActiveConfig();


            
			workspaceView.Icon     = Gdk.Pixbuf.LoadFromResource(sol.Util.GetResourceName("solManager.Resources.icon_01_16.png"));
			// Icon indices: 0 workspace, 1 project, 2 folder, 3 placeholder, 4 file or
			// configuration.
			treeViewIcons = new Gdk.Pixbuf[5];
			treeViewIcons[0]= Gdk.Pixbuf.LoadFromResource(sol.Util.GetResourceName("solManager.Resources.icon_01_16.png"));
			treeViewIcons[1]= Gdk.Pixbuf.LoadFromResource(sol.Util.GetResourceName("solManager.Resources.icon_04_16.png"));
			treeViewIcons[2]= Gdk.Pixbuf.LoadFromResource(sol.Util.GetResourceName("solManager.Resources.icon_03_16.png"));
			treeViewIcons[3]= Gdk.Pixbuf.LoadFromResource(sol.Util.GetResourceName("solManager.Resources.icon_05_16.png"));
			treeViewIcons[4]= Gdk.Pixbuf.LoadFromResource(sol.Util.GetResourceName("solManager.Resources.icon_06_16.png"));

			updateView();
		}
		
		// Storage for item properties
		private void initItemPropsStore()
		{
			// PropsViewRenderer reads column 0 as the property name and column 2 as the property
			// object, so this layout must stay in step with it.
			itemPropsStore = new Gtk.ListStore(typeof(string), typeof(string), typeof(Controller.ItemProperty));
			itempropsview.Model = itemPropsStore;
		}
		
		// Double column tree view for item properties
		private void initItemPropsView()
		{
			CellRendererText rendererText = new CellRendererText();

			rendererText.CellBackgroundGdk = itempropsview.Style.MidColors[0];

			TreeViewColumn nameCol = new TreeViewColumn();
			nameCol.Title = "Property";

			nameCol.PackStart(rendererText, true);
			nameCol.AddAttribute (rendererText, "text", 0);
			nameCol.Sizing = TreeViewColumnSizing.Autosize;
 			itempropsview.AppendColumn (nameCol);

			rendererProps = new PropsViewRenderer();
			rendererProps.Editable = true;

			TreeViewColumn valuesCol = new TreeViewColumn();
			valuesCol.Title = "Value";

			valuesCol.PackStart(rendererProps, true);
			valuesCol.AddAttribute (rendererProps, "text", 1);
			valuesCol.Sizing = TreeViewColumnSizing.Autosize;
			valuesCol.MaxWidth = 0;
			itempropsview.AppendColumn (valuesCol);        
			
			rendererProps.Edited += new PropsViewRenderer.EditedHandler (rendererProps_Edited);

		}
		
		// Double column tree view for solution structure
		private void initTreeColumns()
		{
			CellRendererText renderer;
			
			// Project name column. It has name and version string
			TreeViewColumn col = new TreeViewColumn();
			Gtk.CellRendererPixbuf pbRnd = new Gtk.CellRendererPixbuf();
			
			renderer = new CellRendererText();
			renderer.SizePoints = 8;
			
			col.Title = "Project Name";
			col.Alignment = 0.0f;
			
			col.PackStart(pbRnd, false);
			col.PackStart(renderer, true);
			
 			col.AddAttribute (pbRnd, "pixbuf", 0);
		    col.AddAttribute (renderer, "text", 1);
            col.AddAttribute (renderer, "weight", 4);
			
            col.Sizing = TreeViewColumnSizing.Autosize;
			
			treeview.AppendColumn (col);
       
			// Project/item location
			renderer = new CellRendererText();
			renderer.SizePoints = 8;
			renderer.Height = 1;
			col = new Gtk.TreeViewColumn("Path", renderer, "text", 2);

			treeview.AppendColumn (col);
		}
		
		// List and combo box to select activer configuration
		private void initComboActiveConfig() 
		{
			storeActiveCfg = new Gtk.ListStore(typeof(string), typeof(int));
			CellRendererText renderer = new CellRendererText();

			comboboxActiveCfg.Clear();
			comboboxActiveCfg.Model = storeActiveCfg;
			comboboxActiveCfg.PackStart(renderer, true);
			comboboxActiveCfg.AddAttribute (renderer, "text", 0); 
			comboboxActiveCfg.Changed += new EventHandler(comboboxActiveCfg_Changed);
		}
		#endregion
		
		#region Event handlers of main menu items
		// Ask user a workspace filename to save to, ".sws" added when it has no extension.
		// Returns null if user cancelled
		private string chooseWorkspaceFile(string title, string acceptButton)
		{
			Gtk.FileChooserDialog fcd = new Gtk.FileChooserDialog(title, 
				workspaceView, FileChooserAction.Save, 
				Gtk.Stock.Cancel, ResponseType.Cancel, acceptButton, ResponseType.Accept);
				
			fcd.Modal = true;
			
			Gtk.FileFilter filter = new Gtk.FileFilter();
			filter.Name = "Workspace files";
			filter.AddPattern("*.sws");
			
			fcd.AddFilter(filter);
			
			filter = new Gtk.FileFilter();
			filter.Name = "All files";
			filter.AddPattern("*");
			
			fcd.AddFilter(filter);
			
			int response = fcd.Run();
			// Read the filename before Destroy releases the dialog.
			string fileName = fcd.Filename;
			fcd.Destroy();
			
			if (response != (int)(ResponseType.Accept))
				return null;
			
			// Adds ".sws" only when there is no extension, so "work" becomes "work.sws" but
			// "work.txt" is kept.
			if (!System.IO.Path.HasExtension(fileName))
				fileName += ".sws";
			
			return fileName;
		}
		
		// When "New" menu item is invoked
		protected void newWorkspace()
		{
			// Ask user workspace filename
			string fileName = chooseWorkspaceFile("Create new workspace", Gtk.Stock.Open);
			
			if (fileName == null)
				return;
			
			// A new workspace must not overwrite an existing file or directory.
			if (System.IO.File.Exists(fileName) || System.IO.Directory.Exists(fileName))
			{
				Gtk.MessageDialog md = new Gtk.MessageDialog (
					workspaceView, 
					Gtk.DialogFlags.Modal, 
					Gtk.MessageType.Error, 
					Gtk.ButtonsType.Ok, 
					"Selected file already exsits. You should select non-existing file");
				md.Run();
				md.Destroy();
				return;
			}
			
			controller.onNewWorkspace(fileName);
		}
		
		// When "Open" menu item is invoked
		protected void openWorkspace()
		{
			Gtk.FileChooserDialog fcd = new Gtk.FileChooserDialog("Open workspace", 
				workspaceView, FileChooserAction.Open, 
				Gtk.Stock.Cancel, ResponseType.Cancel, Gtk.Stock.Open, ResponseType.Accept);
				
			fcd.Modal = true;
			
			Gtk.FileFilter filter = new Gtk.FileFilter();
			filter.Name = "Workspace files";
			filter.AddPattern("*.sws");
			
			fcd.AddFilter(filter);
			
			filter = new Gtk.FileFilter();
			filter.Name = "All files";
			filter.AddPattern("*");
			
			fcd.AddFilter(filter);
			
			int response = fcd.Run();
			// Hidden before the controller loads the workspace; the filename is still read before
			// Destroy.
			fcd.Hide();
			
			if (response == (int)(ResponseType.Accept))
			{
				controller.onOpenWorkspace(fcd.Filename);
			}
			fcd.Destroy();
		}
		
		// When "Save" menu item is invoked
		protected void saveWorkspace()
		{
			controller.onSaveWorkspace();
		}
		
		// When "Save As" menu item is invoked
		protected void saveWorkspaceAs()
		{
			string fileName = chooseWorkspaceFile("Save workspace as", Gtk.Stock.Save);
			
			if (fileName != null)
				controller.onSaveWorkspaceAs(fileName);
		}
		
		// When "Close" menu item is invoked
		protected void closeWorkspace()
		{
			controller.onCloseWorkspace();
		}
		
		// Add new project
		protected void addNewProject()
		{
			controller.onAddNewProject();
		}

		// Add configuration
		protected void addNewConfig()
		{
			controller.onAddNewConfiguration();
		}
		#endregion

		#region Update view
		// Update list of recent opened workspaces
		public void updateRecent()
		{
			string[] recentFiles = controller.getRecentFiles();
			
			if (recentFiles == null || recentFiles.Length == 0)
			{
				// Disable recent menu
				menuitem_OpenRecent.Submenu = null;      
				menuitem_OpenRecent.Sensitive = false;
				return;
			}

			Menu recentMenu = new Menu();
			
			menuitem_OpenRecent.Submenu = recentMenu;
			
			foreach (string s in recentFiles)
			{
				// A menu label treats '_' as a mnemonic marker, so each underscore is doubled to
				// show literally: "my_ws.sws" becomes "my__ws.sws". The Label.Text read in
				// menuitem_OpenRecent_activated gives back the single-underscore name.
				string str = "";
				for (int i=0;i<s.Length; i++)
				{
					if (s[i] == '_')
						str += '_';
					str += s[i];
				}

				MenuItem item = new MenuItem( str );
				item.Activated  += new EventHandler(menuitem_OpenRecent_activated);
				
				recentMenu.Append(item);
			}
			
			menuitem_OpenRecent.Sensitive = true;
			recentMenu.ShowAll();
		}

		// Update state of menu items
		public void updateMenuItems()
		{
			// All workspace-dependent items and tool buttons are enabled exactly when a workspace
			// is open.
			bool enable = false;
			if (controller.Workspace != null)
				enable = true;
			
			// Save, Save as
			menuitem_Save.Sensitive = enable;
			menuitem_SaveAs.Sensitive = enable;

			// Close 
			menuitem_Close.Sensitive = enable;
			
			// Projects
			menuitem_Projects.Sensitive = enable;

			// Tool buttons
			toolbutton3.Sensitive = enable;
			toolbutton4.Sensitive = enable;
			toolbutton5.Sensitive = enable;
			
			updateRecent();
		}
		#endregion
		
		#region Update project and folders views
		// Update solution structure view
		private void updateProjectsView()
		{
			// Get number of project in workspace in logical order
			int numProj = controller.Workspace.NumProjects;

			// Iterate tree node correspoded to 'Projects' item
			// We have to remove all items that not exist on disk now (but it items exist in workspace)
			Gtk.TreeIter iterProjects;
			// Path "0:0" is the 'Projects' placeholder, because fillTree adds it as the first
			// child of the workspace root.
			if (treeStore.GetIter(out iterProjects, new TreePath("0:0")))
			{
				Gtk.TreeIter iterChild;
				if (treeStore.IterChildren(out iterChild, iterProjects))
				{
					bool valid = true;
					while (valid) 
					{
						object value = treeStore.GetValue(iterChild, 3);
						
						if (!controller.Workspace.isProjectRecordValid( (sol.Workspace.ProjectRecord)value ))
						{
							// Remove moves the iterator to the next row, and returns false when no
							// rows are left. IterNext must not follow a removal.
							valid = treeStore.Remove(ref iterChild);
						}
						else
						{
							valid = treeStore.IterNext(ref iterChild);
						}
					}
				}
			}

			// We iterate all project of current workspace
			// y is a row index
            for (int y = 0; y < numProj; y++) 
			{
				// We look for the project file on disk with name of the project 
				// at the index y in workspace
				sol.Workspace.ProjectRecord pRec = controller.Workspace.getProjectRecord(y);
				
                // Check if project already in tree view
				// Iterate all child node of the 'Projects' project to find project pRec
                Gtk.TreeIter foundIter = new TreeIter();
			    bool doesntExist = true;
				
				Gtk.TreeIter i;
                if (treeStore.IterChildren(out i, iterProjects)) 
				{
					do {
					    object pRecX = treeStore.GetValue (i, 3);
					    
			             // Rows are matched to project records by Equals on the column 3 object.
			             if (pRecX.Equals(pRec)) 
						 {
							 foundIter = i;
			                 doesntExist = false;
							 break;
						}
					} while (treeStore.IterNext(ref i));
                }

				if (doesntExist) 
				{
					// The current project is not in Project Tree view 
					// We have to add it

					// get project's config
					sol.Configuration cfg = 
						controller.Workspace.getConfiguration( controller.ActiveConfiguration);
					
					// Projects the active configuration skips are shown light; all others are
					// shown heavy.
					int weight = (int)Pango.Weight.Heavy;

					if (cfg != null && cfg.isSkipped(pRec.Project)) {
						weight = (int)Pango.Weight.Light;						
					}
					
					// Append node
					foundIter = treeStore.AppendValues(iterProjects, treeViewIcons[1],
						pRec.Project.Name, 
						"./" + sol.Util.Combine(pRec.RelativePath, pRec.Name),
						pRec, weight );
					
					// Save node for quick access
					treeItems_ref[pRec] = foundIter;
					// The project record and its root folder share one row, so updateViewFolder on
					// a root folder finds the project row.
					treeItems_ref[pRec.Project.RootFolder] = foundIter;
				}
				
				// The current tree view node associated with the current project
				// Update all nodes for the project
                updateFolderView(pRec.Project.RootFolder, foundIter);
            }
		}
		
		// Update folder view
		private void updateFolderView(sol.Folder folder, Gtk.TreeIter treeIter)
		{
			// Get number of items in current folder
		    int numItems = folder.NumItems;

            // Remove non-existing items
            
            // Get the first child item of the tree view node specified
			Gtk.TreeIter iterChild;
			// Drops child rows whose object the folder no longer contains, before adding the
			// missing items.
			if (treeStore.IterChildren(out iterChild, treeIter))
			{
				bool valid = true;
				while (valid) 
				{
					object value = treeStore.GetValue(iterChild, 3);
					
					// Check child item presence in folder
					if (!folder.IsContains((sol.Item)value))
					{
						valid = treeStore.Remove(ref iterChild);
					}
					else
					{
						valid = treeStore.IterNext(ref iterChild);
					}
				}
			}			

			// Iterate all item of the folder
			for (int y = 0; y < numItems; y++) 
			{
				sol.Item item = folder[y];
				
				// Check if item already in tree view
			    Gtk.TreeIter foundIter = new TreeIter();
			    bool doesntExist = true;
				
				Gtk.TreeIter i;
                if (treeStore.IterChildren(out i, treeIter)) 
				{
					do {
					    object value = treeStore.GetValue (i, 3);
					    
			             if (value.Equals(item)) 
						 {
							 foundIter = i;
			                 doesntExist = false;
							 break;
						}
					} while (treeStore.IterNext(ref i));
                }
				
				// Add it if it doesn't exist and sort on the fly
				if (doesntExist)
				{
					// New rows are inserted so that folders come first, then other items, each
					// group in ascending name order. Example: inserting "c.cs" among [SubFolder,
					// b.cs, d.cs] skips the folder, passes b.cs and goes in before d.cs. A new
					// folder goes in before the first non-folder row.
					bool isFolder = item is sol.Folder;
					
					// Do sorting
					Gtk.TreeIter prevIter;
					bool found = false;
					if (treeStore.IterChildren(out prevIter, treeIter))
					{
						Gtk.TreeIter curIter = prevIter;
						
						do 
						{
							object value = treeStore.GetValue (curIter, 3);
							
							// Folders go before other items
							if (isFolder && !(value is sol.Folder))
							{
								prevIter = curIter;
								found = true;
								break;
							}
							
							prevIter = curIter;
							
							// A file never compares against folder rows; it only moves past them.
							if (isFolder || !(value is sol.Folder))
							{
								string name = (string)treeStore.GetValue(curIter, 1);
								
								if (string.Compare(name, 
									System.IO.Path.GetFileName(
										sol.Util.ConvertToSystemPath(item.Name))) > 0)
								{
									found = true;
									break;
								}
							}
							
						} while (treeStore.IterNext(ref curIter));
					}
					
					// Append or insert 
					if (found)
					{
						foundIter = treeStore.InsertNodeBefore(treeIter, prevIter);
					}
					else
					{
						foundIter = treeStore.AppendNode(treeIter);
					}

					// Set node values
					treeStore.SetValue(foundIter, 0, (item is sol.Folder) ? treeViewIcons[2] : treeViewIcons[4]);
					// Column 1 takes the file-name part of the item name and column 2 its
					// directory part.
					treeStore.SetValue(foundIter, 1, System.IO.Path.GetFileName(sol.Util.ConvertToSystemPath(item.Name)));
					treeStore.SetValue(foundIter, 2, System.IO.Path.GetDirectoryName(sol.Util.ConvertToSystemPath(item.Name)));
					treeStore.SetValue(foundIter, 3, item);
					treeStore.SetValue(foundIter, 4, (int)Pango.Weight.Normal);							
					
					treeItems_ref[item] = foundIter;
				}
				
				// If item we examine is folder - process it recursively
				sol.Folder pFolder;
				// Recurses on every folder, existing or new, so nested changes are picked up too.
				if ( (pFolder = item as sol.Folder) != null )
				{
					updateFolderView(pFolder, foundIter);
				}
			}
		}
		
		// We find quickly a folder node in our treeview using reference table
		public void updateViewFolder(sol.Folder folder)
		{
			// A folder with no row is ignored.
			if (!treeItems_ref.ContainsKey(folder))
				return;
			
			Gtk.TreeIter treeIter = (Gtk.TreeIter)treeItems_ref[folder];
			
			updateFolderView(folder, treeIter);
		}
		
		// We find quickly a project node in our treeview using reference table
		public void updateViewProject(sol.Workspace.ProjectRecord pRec)
		{
			// A project without a row falls back to a full rebuild.
			if (!treeItems_ref.ContainsKey(pRec))
			{
				updateView();
				return;
			}

			Gtk.TreeIter treeIter = (Gtk.TreeIter)treeItems_ref[pRec];
			
			updateFolderView(pRec.Project.RootFolder, treeIter);
		}
		
		// Update active configurations view
		public void updateViewConfigs()
		{
			// While this flag is set, the combo's Changed handler only records the active
			// configuration and does not rebuild the tree.
			bUpdatingViewConfigs = true;

			// Clear combo box
			storeActiveCfg.Clear();
			
			// If no workspace selected, do nothing
			if (controller.Workspace == null)
			{
				comboboxActiveCfg.Sensitive = false;
				return;
			}
			
			string currentActiveCfg = controller.ActiveConfiguration;

			int cnt = controller.Workspace.NumConfigs;
			
			// No configurations, nothing to select
			if (cnt == 0)
			{
				comboboxActiveCfg.Sensitive = false;
				return;
			}
			
			// Make sensitive combo box
			comboboxActiveCfg.Sensitive = true;
			
	        for (int i = 0; i < cnt; i++)
			{
				sol.Configuration pCfg = controller.Workspace.getConfiguration(i);

				storeActiveCfg.AppendValues (pCfg.Name, i); 
	            if (pCfg.Name == currentActiveCfg)
				{
					// The store is filled in configuration order, so combo index i is
					// configuration i.
					comboboxActiveCfg.Active = i;
				}
			}

			bUpdatingViewConfigs = false;
		}
		
		// Richedt function to update view
		public void updateView(object o)
		{
			// If model is invalid, drop all changes
			if (o is sol.Workspace)
			{
				updateView();
				return;
			}

			if (o is sol.Project)
			{
				updateViewProject(
					controller.Workspace.getProjectRecord(o as sol.Project)
				);
				
				return;
			}
			
			if (o is sol.Workspace.ProjectRecord)
			{
				updateViewProject(o as sol.Workspace.ProjectRecord);
				return;
			}
			
			if (o is sol.Folder)
			{
				updateViewFolder(o as sol.Folder);
				return;
			}
			
			// The projects placeholder refreshes every project row.
			if (o is Controller.ProjectsHolder)
			{
				updateProjectsView();
				return;
			}
		}
		
		// Update title
		public void updateStatus()
		{
			if (controller.Workspace != null)
			{
				if (controller.Changed)
				{
					// "[*]" in the title marks unsaved changes.
					workspaceView.Title = controller.Workspace.Name + "[*] - Sol manager";
				}
				else
				{
					workspaceView.Title = controller.Workspace.Name + " - Sol manager";
				}
			}
			else
			{
				workspaceView.Title = "Sol manager";
			}
		}

		// Update whole view
		public void updateView()
		{
			// Clear static tree view
			treeStore.Clear();
			
			// Create new table of references
			treeItems_ref = new Hashtable();

			// Update main menu 
			updateMenuItems();
			
			// Update active configurtaions
			updateViewConfigs();
			
			// Update title
			updateStatus();

			// If no workspace selected, do nothing
			if (controller.Workspace == null)
			{	
				// With no workspace, only the menus, the combo and the title are refreshed.
				return;
			}

			// Workspace structure
			fillTree();
		}
		
		// Fill static tree view with filled model
		public void fillTree()
		{
			// Add root - workspace
			TreeIter iterRoot = treeStore.AppendValues(treeViewIcons[0], 
				"Workspace <"+controller.Workspace.Name+">", 
				controller.Workspace.WorkingFolder,
				controller.Workspace, 
				(int)Pango.Weight.Bold);

			treeItems_ref[controller.Workspace] = iterRoot;
				
			// Add 'Projects' placeholder
			TreeIter iterProjects = treeStore.AppendValues(iterRoot, 
				treeViewIcons[3], 
				"Projects", 
				"",
				controller.HolderProjects, 
				(int)Pango.Weight.Light);

			treeItems_ref[controller.HolderProjects] = iterProjects;
				
			// Add 'Configurations' placeholder 
			TreeIter iterConfigs = treeStore.AppendValues(iterRoot, 
				treeViewIcons[3], 
				"Configurations", 
				"",
				controller.HolderConfigs, 
				(int)Pango.Weight.Light);
				
			treeItems_ref[controller.HolderConfigs] = iterConfigs;

			// Update projects view
			updateProjectsView();
	        
			// Ugly, but effective. Add configuratuions hierarchically
		    int cnt = controller.Workspace.NumConfigs;
			
	        for (int i = 0; i < cnt; i++) 
			{
				// For configurations, the path column shows the description instead.
				TreeIter iter = treeStore.AppendValues(iterConfigs, 
					treeViewIcons[4], 
					controller.Workspace.getConfiguration(i).Name,
					controller.Workspace.getConfiguration(i).Info.Description,
					controller.Workspace.getConfiguration(i),
					(int)Pango.Weight.Normal);

				treeItems_ref[controller.Workspace.getConfiguration(i)] = iter;
			}
			
			// Expand 'Configurations', 'Projects' and workspace
			treeview.ExpandRow(new TreePath("0"), false);
			treeview.ExpandRow(new TreePath("0:0"), false);
			treeview.ExpandRow(new TreePath("0:1"), false);
		}
		#endregion
		
		#region Item properties routines
		// Clear item properties
		public void clearItemProperties()
		{
			itemPropsStore.Clear();
		}

		// Populate item properties tree view
		private void updateItemProperties(object o)
		{
			itemPropsStore.Clear();

			Controller.ItemProperty[] ar = controller.getItemProperties(o);

			foreach (Controller.ItemProperty p in ar)
			{
				itemPropsStore.AppendValues(p.Property, p.Value, p);
			}
		}
		#endregion

		#region Views
		/// <summary>
		/// Returns true when closing may go ahead. Save and "Don't save" both allow it; Cancel or
		/// closing the dialog returns false.
		/// </summary>
		public bool confirmCloseWorkspace()
		{
			if (controller.Workspace != null)
			{
				// If workspace changed, ask user what to do
				if (controller.Changed)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append("Current workspace <" + controller.Workspace.Name + "> ");
					builder.Append("has been changed since last save operation\n\n");
					builder.Append("Save workspace before closing?\n");

					Gtk.MessageDialog md = new Gtk.MessageDialog (
						workspaceView, 
						Gtk.DialogFlags.Modal, 
						Gtk.MessageType.Question, 
						Gtk.ButtonsType.None, 
						false,
						builder.ToString());
					md.AddButton("Save", ResponseType.Yes);			
					md.AddButton("Don't save", ResponseType.No);			
					md.AddButton("Cancel", ResponseType.Cancel);			
	
					int responseId = md.Run();	
					md.Destroy();
					
					if (responseId == (int)ResponseType.Yes)
					{
						controller.onSaveWorkspace();
						return true;
					}
	
					if (responseId == (int)ResponseType.No)
					{
						return true;
					}
					
					return false;
	
				}
				
				return true;
			}
			
			return true;
		}

		// Save view state before exitting
		public void saveState()
		{
			// Workspace view position and size
			workspaceView.Deiconify();
			
			int x, y;
			workspaceView.GetPosition(out x, out y);
			
			int width, height;
			workspaceView.GetSize(out width, out height);

			// Stored as "x;y;width;height", for example "180;211;590;529".
			Settings.Get().setProperty("WorkspaceView", 
				string.Format("{0};{1};{2};{3}", x, y, width, height)
				);
			
			Settings.Get().setProperty("WorkspaceViewSplitter", this.vpaned1.Position.ToString() );
		}
		
		// Restore view state before entering
		public void restoreState()
		{
			string strResult;
			
			if (Settings.Get().getProperty("WorkspaceView", out strResult))
			{
				// WorkspaceView = 180;211;590;529
				string[] ar = strResult.Split(';');
				// Values that are malformed, out of range or not exactly four fields are ignored,
				// and the window keeps its default geometry.
				if (ar.Length == 4)
				{
					try 
					{
						int x = int.Parse(ar[0]);
						int y = int.Parse(ar[1]);
						int width = int.Parse(ar[2]);
						int height = int.Parse(ar[3]);
						
						workspaceView.Move(x, y);
						workspaceView.Resize(width, height);
					} 
					catch (System.FormatException) {}
				    catch (System.OverflowException) {}
				}
			}
			
			if (Settings.Get().getProperty("WorkspaceViewSplitter", out strResult))
			{
				
				try
				{		
					int pos = int.Parse(strResult);
					this.vpaned1.Position = pos;
				}
				catch (System.FormatException) { }
				catch (System.OverflowException) { }
			}
		
		}
		#endregion
		
		#region Event handlers
		// Handle window closing
		protected void on_workspaceView_delete_event(object o, Gtk.DeleteEventArgs args)
		{
			controller.onQuit();
			// Stops GTK from destroying the window; the controller's quit handling decides what
			// happens next.
			args.RetVal = true;
		}
		
		// Make seletion
		private bool selectionFunction(Gtk.TreeSelection selection, Gtk.TreeModel model, Gtk.TreePath path, bool path_currently_selected)
		{
			// Deselecting is always allowed, and so is the first selection.
			if (path_currently_selected)
				return true;
			
			if (treeview.Selection.CountSelectedRows() < 1)
				return true;
			
			// If selected item do not share the same type with the item we are trying to select,
			// do not select it
			Gtk.TreeIter selectedItemIter;
			model.GetIter(out selectedItemIter, path);
			object selectedItem = model.GetValue(selectedItemIter, 3);
			
			// A row joins the selection only if its object has the same type as every selected
			// object, or a type derived from it or one it derives from. Configuration subclasses
			// may be mixed. Selected rows with a null object are skipped.
			Gtk.TreePath [] paths = selection.GetSelectedRows(out model);
			
			ArrayList list = new ArrayList();
			Gtk.TreeIter treeIter;
			object value;
			
			foreach(Gtk.TreePath p in paths)
			{
				if (model.GetIter(out treeIter, p))
				{
					value = model.GetValue(treeIter, 3);
					if (value != null)
						list.Add(value);
				}
			}
			
			bool result = true;
			foreach(object o in list)
			{
				if (o.GetType() != selectedItem.GetType() 
					&& !o.GetType().IsSubclassOf(selectedItem.GetType())
					&& !selectedItem.GetType().IsSubclassOf(o.GetType()))
				{
					if (!(o.GetType().IsSubclassOf(typeof(sol.Configuration))
						&& selectedItem.GetType().IsSubclassOf(typeof(sol.Configuration)) ) )
					{
						result = false;
						break;
					}
				}
			}
			
			return result;
		}
		
		// Handle tree button press event
		[ConnectBefore]
		private void treeview_ButtonPressEvent(object o, Gtk.ButtonPressEventArgs args)
		{
			// Display properties
			Gtk.TreePath path;
			Gtk.TreeIter iter;
			// Properties follow the row under the pointer for any mouse button.
			if (treeview.GetPathAtPos((int)args.Event.X, (int)args.Event.Y, out path)
				&& treeStore.GetIter(out iter, path))
		    {
				updateItemProperties (treeStore.GetValue (iter, 3));
			}
			
			if (args.Event.Button == 3)
		    {
			    Gtk.TreeSelection treeSelection = treeview.Selection;

			    // A right-click with at most one selected row selects the clicked row instead. A
			    // larger selection is kept, so the popup acts on all of it.
			    if (treeSelection.CountSelectedRows() <= 1)
			    {
					treeSelection.UnselectAll ();
					if (path != null)
						treeSelection.SelectPath (path);
			    }
 
			    Gtk.TreeModel model;
			    Gtk.TreeIter treeIter;
				Gtk.TreePath [] paths = treeSelection.GetSelectedRows(out model);
				
				ArrayList list = new ArrayList();
				
				foreach(Gtk.TreePath p in paths)
				{
					if (model.GetIter(out treeIter, p))
						list.Add(model.GetValue(treeIter, 3));
				}
				
				controller.onPopupMenu(list.ToArray());		
				// Stops the default handler from changing the selection made above.
				args.RetVal = true;
			}
		}
		
		// Handle event when active configuration is changed
		private void comboboxActiveCfg_Changed(object sender, EventArgs e)
		{
			// Active is -1 while the combo store is empty or nothing is chosen.
			if (controller.Workspace != null && comboboxActiveCfg.Active != -1)
			{
				controller.ActiveConfiguration = controller.Workspace.getConfiguration(comboboxActiveCfg.Active).Name;
				
				if (!bUpdatingViewConfigs)
				{ 
					treeStore.Clear();
					fillTree(); 
				}
			}
		}
		
		// Handle event when item property changed
		private void rendererProps_Edited (object sender, PropsViewRenderer.EditedArgs args) 
		{
			Gtk.TreeIter iter;
			
			if (itemPropsStore.GetIter (out iter, new Gtk.TreePath (args.Path)))
			{
				// Set property value
				Controller.ItemProperty p = 
					(Controller.ItemProperty)itemPropsStore.GetValue(iter, 2);
				
				// The property object is updated first, then the shown text, and then the
				// controller is marked as changed.
				p.Change (args.NewText);
			
				// Update item's porperty value 
				itemPropsStore.SetValue (iter, 1, args.NewText); 
				controller.invalidateStatus();
			}
		}
		
		protected void on_menuitem_New_activate (object o, EventArgs args)
		{
			newWorkspace();
		}
		
		protected void on_menuitem_Open_activate (object o, EventArgs args)
		{
			openWorkspace();
		}
		
		private void menuitem_OpenRecent_activated (object sender, EventArgs e)
		{
			Gtk.MenuItem item = sender as Gtk.MenuItem;
			
			if (item != null)
			{
				Gtk.Label label = item.Child as Gtk.Label;
				
				if (label != null)
				{
					controller.onOpenWorkspace( label.Text );
				}
			}
		}

		protected void on_menuitem_Save_activate (object o, EventArgs args)
		{
			saveWorkspace();
		}
		
		protected void on_menuitem_SaveAs_activate (object o, EventArgs args)
		{
			saveWorkspaceAs();
		}
		
		protected void on_menuitem_Close_activate (object o, EventArgs args)
		{
			closeWorkspace();
		}
		
		protected void on_menuitem_Exit_activate (object o, EventArgs args)
		{
			controller.onQuit();
		}
		
		protected void on_menuitem_Prefs_activate (object o, EventArgs args)
		{
			controller.onEditPreferences();
		}

		protected void on_menuitem_AddNewProject_activate (object o, EventArgs args)
		{
			addNewProject();
		}

		protected void on_menuitem_AddExistingProject_activate (object o, EventArgs args)
		{
			controller.onAddExistingProject();
		}

		protected void on_menuitem_NewConfig_activate (object o, EventArgs args)
		{
			addNewConfig();
		}
		
		protected void on_menuitem_About_activate (object o, EventArgs args)
		{
			solManager.Utils.MsgBox.Show("Sol manager. Version 0.1.6" + 
				"\nCopyright (C) 2005, Jane Doe" + 
				"\n\nhttp://sol-manager.example" +
				"\n\nSol Manager comes with ABSOLUTELY NO WARRANTY;" +
				"\nThis is free software, and you are welcome to redistribute it" +
				"\nunder certain conditions. See \"copying\" document for more details.");
		}	

		protected void on_toolbutton1_clicked (object o, EventArgs args)
		{
			newWorkspace();
		}

		protected void on_toolbutton2_clicked (object o, EventArgs args)
		{
			openWorkspace();
		}

		protected void on_toolbutton3_clicked (object o, EventArgs args)
		{
			saveWorkspace();
		}
		
		protected void on_toolbutton4_clicked (object o, EventArgs args)
		{
			controller.onBuildWorkspace();
		}

		protected void on_toolbutton5_clicked (object o, EventArgs args)
		{
			controller.onValidateWorkspace();
		}

		#endregion
	}
}
