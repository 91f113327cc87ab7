/*
 * Builds fixed context-menu definitions for each kind of workspace tree node, shows the matching
 * one as a GTK popup, and runs the chosen command on the nodes that were right-clicked. The
 * constructor fills the seven MenuItem arrays once. popup picks an array by MenuType, stores the
 * selection in the objects field and hands both to View. View wires each item's Handler to
 * activation and asks each StateHandler whether to grey the item out. The handlers run later, read
 * the stored objects field, and mostly forward to the workspace controller. After changing the
 * tree they call its invalidate on the affected node.
 */
using System;
using Gtk;

namespace solManager.Workspace.PopupMenu
{
	public class Controller
	{
		/// <summary>
		/// Kind of node the menu is for; popup has no case for Unknown, so no menu is shown for it.
		/// </summary>
		public enum MenuType
		{
			Unknown=0,
			Workspace,
			Projects,
			Project,
			Folder,
			Item,
			Configurations,
			Configuration,
		}
		
		/// <summary>
		/// Workspace controller that most handlers forward to; its invalidate refreshes the changed
		/// part of the tree.
		/// </summary>
		private solManager.Workspace.Controller controller;
		/// <summary>
		/// Selection from the latest popup call; single-target handlers read objects[0], so they
		/// expect at least one element.
		/// </summary>
		private object[]						objects;
		
		public Controller(solManager.Workspace.Controller controller)
		{
			this.controller=controller;
			
			// A "-" label becomes a separator in View, and entries with a null handler are shown
			// disabled.
			menu_Workspace=
				new MenuItem[] {
					new MenuItem("_Build all",			MenuIcon.None,			new EventHandler(onWorkspace_Build)),
					new MenuItem("-",							MenuIcon.None,			null),
					new MenuItem("_Add new project",	MenuIcon.Add,			new EventHandler(onWorkspace_AddNewProject)),
					new MenuItem("Add e_xisting project",MenuIcon.Open,		new EventHandler(onWorkspace_AddExistingProject)),
					new MenuItem("Add _configuration",	MenuIcon.None,			new EventHandler(onWorkspace_AddConfiguration)),
					new MenuItem("-",							MenuIcon.None,			null),
					new MenuItem("Close workspace",		MenuIcon.Close,		new EventHandler(onWorkspace_Close)),
				};
			
			// Same commands and handlers as the workspace menu, minus configuration and close, for
			// the projects holder node.
			menu_Projects=
				new MenuItem[] {
					new MenuItem("_Build all",			MenuIcon.None,			new EventHandler(onWorkspace_Build)),
					new MenuItem("-",							MenuIcon.None,			null),
					new MenuItem("_Add new project",	MenuIcon.Add,			new EventHandler(onWorkspace_AddNewProject)),
					new MenuItem("Add e_xisting project",MenuIcon.Open,		new EventHandler(onWorkspace_AddExistingProject)),
				};
			
			menu_Configs=
				new MenuItem[] {
					new MenuItem("_Add new configuration",MenuIcon.Add,		new EventHandler(onWorkspace_AddConfiguration)),
				};
			
			// Entries tagged with update_NoMultiple act on objects[0] only and are disabled when
			// more than one node is selected. Paste has no handler, so it stays disabled even for
			// a single selection. Build, Remove and Properties pass the whole selection on.
			menu_Project=
				new MenuItem[] {
					new MenuItem("_Build",						MenuIcon.None,				new EventHandler(onProject_Build)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("_Add files...",				MenuIcon.Add,				new EventHandler(onProject_AddFiles),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("_Import directory...",MenuIcon.Add,				new EventHandler(onProject_ImportDir),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("_Create folder",			MenuIcon.New,				new EventHandler(onProject_CreateFolder),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("_Paste",						MenuIcon.Paste,			null,
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("_Remove from workspace",MenuIcon.Remove,				new EventHandler(onProject_RemoveFromSolution)),
					new MenuItem("Rename",					MenuIcon.None,				new EventHandler(onProject_Rename),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("Manage dependencies",	MenuIcon.None,				new EventHandler(onProject_ManageDependencies)),
					new MenuItem("Properties",				MenuIcon.Settings,		new EventHandler(onProject_EditProperties)),
				};
			
			// Cut and Copy have no handler, so View always shows them disabled; Remove shares
			// onItem_Remove with the item menu.
			menu_Folder=
				new MenuItem[] {
					new MenuItem("_Add files...",				MenuIcon.Add,				new EventHandler(onFolder_AddFiles),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("_Import directory...",	MenuIcon.Add,				new EventHandler(onFolder_ImportDir),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("Create folder",			MenuIcon.New,				new EventHandler(onFolder_CreateFolder),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("_Cut",						MenuIcon.Cut,				null),
					new MenuItem("_Copy",						MenuIcon.Copy,				null),
					new MenuItem("_Paste",						MenuIcon.Paste,			null,
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("_Remove from project",	MenuIcon.Remove,				new EventHandler(onItem_Remove)),
				};
			
			menu_Item=
				new MenuItem[] {
					new MenuItem("_Cut",						MenuIcon.Cut,				null),
					new MenuItem("_Copy",						MenuIcon.Copy,				null),
					new MenuItem("_Paste",						MenuIcon.Paste,			null,
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("_Remove from project",	MenuIcon.Remove,				new EventHandler(onItem_Remove)),
				};
			
			// Make a copy has no handler and is always disabled; the state handler only matters
			// for the other entries.
			menu_Config=
				new MenuItem[] {
					new MenuItem("Make a _copy",			MenuIcon.None,				null,new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("Rename",					MenuIcon.None,				new EventHandler(onConfig_Rename),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("_Remove",					MenuIcon.Remove,			new EventHandler(onConfig_Remove),
																			new MenuItem.UpdateStateHandler(update_NoMultiple)),
					new MenuItem("-",								MenuIcon.None,				null),
					new MenuItem("Properties",				MenuIcon.Settings,		new EventHandler(onConfig_EditProperties)),
				};
		}
		
		/// <summary>
		/// View maps each value except None to a GTK stock image; None leaves the entry without an
		/// image.
		/// </summary>
		public enum MenuIcon {
			None=0,
			Add,
			Remove,
			
			New,
			
			Open,
			Close,
			
			Cut,
			Copy,
			Paste,
			
			Settings,
		}
		
		/// <summary>
		/// View only acts on Disabled; Checked and RadioChecked are treated like Normal there.
		/// </summary>
		public enum MenuState {
			Normal=0,
			Disabled,
			
			Checked,
			RadioChecked,
		}
		
		/// <summary>
		/// Plain description of one menu entry; View reads its fields to build the real GTK item.
		/// </summary>
		public class MenuItem {
			/// <summary>
			/// Called once per entry while View builds the menu, with the entry and the current
			/// selection, and returns how the entry should look.
			/// </summary>
			public delegate MenuState UpdateStateHandler(MenuItem item,object[] objs);
			
			public string			Label;
			public MenuIcon			Icon;
			public EventHandler		Handler;
			public UpdateStateHandler StateHandler;
			
			public MenuItem(string label,MenuIcon icon,EventHandler handler,UpdateStateHandler statehandler) {
				Label=label;
				Icon=icon;
				Handler=handler;
				StateHandler=statehandler;
			}
			
			public MenuItem(string label,MenuIcon icon,EventHandler handler)
			: this(label,icon,handler,null) {
			}
			
			/// <summary>
			/// Shorter constructors default to no icon and no state handler.
			/// </summary>
			public MenuItem(string label,EventHandler handler)
			: this(label,MenuIcon.None,handler) {
			}
		}
		
		#region Menus
		private MenuItem[]	menu_Workspace;
		
		private MenuItem[]	menu_Projects;
		
		private MenuItem[]	menu_Configs;
		
		private MenuItem[]	menu_Project;
		
		private MenuItem[]	menu_Folder;
		
		private MenuItem[]	menu_Item;
		
		private MenuItem[]	menu_Config;
		#endregion
		
		/// <summary>
		/// Types without a case leave view null, so nothing is shown for them.
		/// </summary>
		public void popup(MenuType type,object[] objects) {
			PopupMenu.View	view=null;
			
			// Stored before the menu appears because activation handlers run after Popup returns
			// and read this field, not the argument.
			this.objects=objects;
			
			switch( type ) {
				case MenuType.Workspace		:view=new View(menu_Workspace,objects);		break;
				case MenuType.Projects			:view=new View(menu_Projects,objects);			break;
				case MenuType.Configurations	:view=new View(menu_Configs,objects);			break;
				case MenuType.Project			:view=new View(menu_Project,objects);			break;
				case MenuType.Folder				:view=new View(menu_Folder,objects);			break;
				case MenuType.Item				:view=new View(menu_Item,objects);				break;
				case MenuType.Configuration	:view=new View(menu_Config,objects);			break;
			}
				
			if( view!=null )
				view.popup();
			
			objects=null;
		}
		
		public void onWorkspace_Build(object o,EventArgs evt) {
			controller.onBuildWorkspace();
		}
		
		public void onWorkspace_AddNewProject(object o,EventArgs evt) {
			controller.onAddNewProject();
		}
		
		public void onWorkspace_AddExistingProject(object o,EventArgs evt) {
			controller.onAddExistingProject();
		}
		
		public void onWorkspace_Close(object o,EventArgs evt) {
			controller.onCloseWorkspace();
		}
		
		public void onWorkspace_AddConfiguration(object o,EventArgs evt) {
			controller.onAddNewConfiguration();
		}
		
		/// <summary>
		/// The whole selection is passed, so several projects can be built at once.
		/// </summary>
		public void onProject_Build(object o,EventArgs evt) {
			controller.onBuildProjects(objects);
		}
		
		/// <summary>
		/// Adds files picked in a chooser to the root folder of the project in objects[0]. Each
		/// chosen path is converted to SOL form and made relative to the working folder joined with
		/// the project's relative path. Files that findByName already finds in the project are
		/// logged and skipped.
		/// </summary>
		public void onProject_AddFiles(object o,EventArgs evt) {
			sol.Workspace.ProjectRecord projRec=objects[0] as sol.Workspace.ProjectRecord;
			
			if( projRec==null || projRec.Project==null )
				return;
			
			// The chooser opens in the project's directory, converted back to system path form.
			string				prevPath=sol.Util.ConvertToSystemPath(
				sol.Util.Combine(projRec.Project.Workspace.WorkingFolder,
										projRec.RelativePath));

			string[]			files=solManager.Utils.AddFilesChooser.Controller.AddFiles("Add files",prevPath);
			
			if( files!=null && files.Length>0 ) {
				foreach( string sysPath in files ) {
					string sp=sol.Util.ConvertToSOLPath(sysPath);
					
					string	srcDir=sol.Util.Combine(
						sol.Util.ConvertToSOLPath(controller.Workspace.WorkingFolder),
						projRec.RelativePath);
					
					sp=sol.Util.GetRelativePath(srcDir,sp);
					
					// A match from findByName means the file is registered already, so it is
					// logged and not added a second time.
					if( projRec.Project.findByName(sp)==null )
						projRec.Project.RootFolder.addItem(new sol.Item(sp));
					else
						solManager.Utils.Log.Get().message("Notice: File \"{0}\" already registered in project. Skipping\n",sp);
				}
				
				// Refresh happens only when at least one file was chosen, even if every one was
				// skipped as a duplicate.
				controller.invalidate(projRec);
			}
		}
		
		/// <summary>
		/// Recursively mirrors a disk directory into sFolder. Files become items whose paths are
		/// relative to the project directory, not to relFilePath. Each subdirectory becomes a new
		/// sol.Folder named after its last path segment. It is added to sFolder before recursion
		/// fills it, so empty directories still produce folders. relFilePath grows with each level
		/// but is only passed down. Errors from Directory.GetFiles or GetDirectories propagate to
		/// the menu handler.
		/// </summary>
		private void importFolder(string folderPath,string relFilePath,
			sol.Workspace.ProjectRecord pRec,sol.Folder sFolder) {
			
			string[] files=System.IO.Directory.GetFiles(folderPath);
			
			foreach( string file in files ) {
				// Extensions are compared in lower case, so "X.SP" is skipped as well as "x.sp".
				if( file.ToLower().EndsWith(".sp") || file.ToLower().EndsWith(".sws") ) {
					solManager.Utils.Log.Get().message(
						"Note: file \"{0}\" was skipped during import as it is Sol project file.\n",file);
					
					continue;
				}

				// Recomputed per file but always the same for one project record.
				string	srcDir=sol.Util.Combine(
					sol.Util.ConvertToSOLPath(
						pRec.Project.Workspace.WorkingFolder),
						pRec.RelativePath);
				
				string	sFile=sol.Util.ConvertToSOLPath(file);
				
				string	relPath=sol.Util.GetRelativePath(srcDir,sFile);
			
				sol.Item	item=new sol.Item(relPath);
				
				if( pRec.Project.findByName(relPath)==null )
					sFolder.addItem(item);
				else
					solManager.Utils.Log.Get().message("Notice: File \"{0}\" already registered in project. Skipping\n",relPath);
			}
			
			string[] dirs=System.IO.Directory.GetDirectories(folderPath);
			
			foreach( string dir in dirs ) {
				sol.Folder	folder=new sol.Folder(
					System.IO.Path.GetFileName(dir));
				
				sFolder.addItem(folder);
				
				importFolder(dir,
					sol.Util.Combine(relFilePath,System.IO.Path.GetFileName(dir)),	
					pRec,folder);
			}
		}

		/// <summary>
		/// Imports the chosen directory's contents straight into the project root, not into a new
		/// folder named after it.
		/// </summary>
		public void onProject_ImportDir(object o,EventArgs evt) {
			sol.Workspace.ProjectRecord projRec=objects[0] as sol.Workspace.ProjectRecord;
			
			if( projRec==null || projRec.Project==null )
				return;
			
			string prevPath=sol.Util.ConvertToSystemPath(
				sol.Util.Combine(projRec.Project.Workspace.WorkingFolder,
				                 projRec.RelativePath));

			string dirPath=solManager.Utils.DirChooser.Controller.Show(
				"Select directory to import",prevPath);
			
			if( dirPath!=null && dirPath.Length>0 ) {
				importFolder(dirPath,"",projRec,projRec.Project.RootFolder);
				controller.invalidate(projRec);
			}
		}
		
		/// <summary>
		/// InputDialog.Run signals confirmation; the entered name is used as typed for a new folder
		/// at the project root.
		/// </summary>
		public void onProject_CreateFolder(object o,EventArgs evt) {
			sol.Workspace.ProjectRecord projRec=objects[0] as sol.Workspace.ProjectRecord;
			
			if( projRec==null || projRec.Project==null )
				return;
			
			solManager.Utils.InputDialog indlg=new solManager.Utils.InputDialog(
				"Create folder","Enter name of the new folder");
			
			if( indlg.Run() ) {
				projRec.Project.RootFolder.addItem(new sol.Folder(indlg.Result));
				controller.invalidate(projRec.Project.RootFolder);
			}
		}
		
		/// <summary>
		/// Accepts both sol.Project and project record entries and ignores anything else. The
		/// projects holder is refreshed once after all removals.
		/// </summary>
		public void onProject_RemoveFromSolution(object o,EventArgs evt) {
			foreach( object obj in objects ) {
				if( obj is sol.Project )
					controller.Workspace.RemoveProject((sol.Project)obj);
				else if( obj is sol.Workspace.ProjectRecord )
					controller.Workspace.RemoveProject(
						((sol.Workspace.ProjectRecord)obj).Project);
			}
			
			controller.invalidate(controller.HolderProjects);
		}
		
		/// <summary>
		/// A selection that isn't a project record does nothing.
		/// </summary>
		public void onProject_Rename(object o,EventArgs evt) {
			sol.Workspace.ProjectRecord projRec=objects[0] as sol.Workspace.ProjectRecord;
			
			if( projRec!=null )
				controller.onRenameProject(projRec.Project);
		}
		
		public void onProject_ManageDependencies(object o,EventArgs evt) {
			sol.Workspace.ProjectRecord projRec=objects[0] as sol.Workspace.ProjectRecord;
			
			if( projRec!=null )
				controller.onManageDependencies(projRec.Project);
		}
		
		public void onProject_EditProperties(object o,EventArgs evt) {
			controller.onEditProperties(objects);
		}
		
		/// <summary>
		/// Works like onProject_AddFiles, but items go into the selected folder. Paths stay
		/// relative to the owning project's directory, found through its project record.
		/// </summary>
		public void onFolder_AddFiles(object o,EventArgs evt) {
			sol.Folder folder=objects[0] as sol.Folder;
			
			if( folder==null )
				return;
			
			string		prevPath=sol.Util.ConvertToSystemPath(
								sol.Util.Combine(folder.Project.Workspace.WorkingFolder,
								folder.Project.Workspace.getProjectRecord(folder.Project.Id).RelativePath));
			
			string[]		files=solManager.Utils.AddFilesChooser.Controller.AddFiles("Add files",prevPath);
			
			if( files!=null && files.Length>0 ) {
				sol.Project				project=folder.Project;
				
				sol.Workspace.ProjectRecord	projRec=
					controller.Workspace.getProjectRecord(project);
				
				foreach( string sysPath in files ) {
					string sp=sol.Util.ConvertToSOLPath(sysPath);
					
					string	srcDir=sol.Util.Combine(
						sol.Util.ConvertToSOLPath(controller.Workspace.WorkingFolder),
						projRec.RelativePath);
					
					sp=sol.Util.GetRelativePath(srcDir,sp);
					
					if( folder.Project.findByName(sp)==null )
						folder.addItem(new sol.Item(sp));
					else
						solManager.Utils.Log.Get().message("Notice: File \"{0}\" already registered in project. Skipping\n",sp);
				}
				
				controller.invalidate(folder);
			}
		}
		
		/// <summary>
		/// Like onProject_ImportDir, but the directory contents land inside the selected folder.
		/// </summary>
		public void onFolder_ImportDir(object o,EventArgs evt) {
			sol.Folder folder=objects[0] as sol.Folder;
			
			if( folder==null )
				return;
			
			string prevPath=sol.Util.ConvertToSystemPath(
				sol.Util.Combine(
					folder.Project.Workspace.WorkingFolder,
					folder.Project.Workspace.getProjectRecord(folder.Project.Id).RelativePath));

			string dirPath=solManager.Utils.DirChooser.Controller.Show(
				"Select directory to import",prevPath);
			
			if( dirPath!=null && dirPath.Length>0 ) {
				sol.Project				project=folder.Project;
				
				sol.Workspace.ProjectRecord	projRec=
					controller.Workspace.getProjectRecord(project);
				
				importFolder(dirPath,"",projRec,folder);
				controller.invalidate(folder);
			}
		}
		
		public void onFolder_CreateFolder(object o,EventArgs evt) {
			sol.Folder folder=objects[0] as sol.Folder;
			
			if( folder==null )
				return;
			
			solManager.Utils.InputDialog indlg=new solManager.Utils.InputDialog(
						"Create folder","Enter name of the new folder");
			
			if( indlg.Run() ) {
				folder.addItem(new sol.Folder(indlg.Result));
				controller.invalidate(folder);
			}
		}
		
		/// <summary>
		/// Each selected object is cast to sol.Item by the foreach, so any other type throws
		/// InvalidCastException. Parents are collected without duplicates so each folder is
		/// refreshed once after all removals. Items with no parent are skipped.
		/// </summary>
		public void onItem_Remove(object o,EventArgs evt) {
			System.Collections.ArrayList		parentFolders=new System.Collections.ArrayList();
			
			foreach( sol.Item it in objects ) {
				if( it.Parent!=null ) {
					if( !parentFolders.Contains(it.Parent) )
						parentFolders.Add(it.Parent);
					
					it.Parent.removeItem(it);
				}
			}
			
			foreach( object folder in parentFolders )
				controller.invalidate(folder);
		}
		
		public void onConfig_Rename(object o,EventArgs evt) {
			sol.Configuration	cfg=objects[0] as sol.Configuration;
			
			if( cfg!=null )
				controller.onRenameConfiguration(cfg);
		}
		
		public void onConfig_Remove(object o,EventArgs evt) {
			sol.Configuration cfg=objects[0] as sol.Configuration;
			
			if( cfg!=null )
				controller.onRemoveConfiguration(cfg);
		}
		
		public void onConfig_EditProperties(object o,EventArgs evt) {
			controller.onEditProperties(objects);
		}
		
		/// <summary>
		/// Example: two selected nodes give objs.Length 2 and so Disabled; one node, or an empty
		/// array, gives Normal.
		/// </summary>
		private MenuState update_NoMultiple(MenuItem item,object[] objs) {
			if( objs.Length>1 )
				return MenuState.Disabled;
			else
				return MenuState.Normal;
		}
	}
}
