/*
 * Presents the add-existing-project wizard from a Glade resource: page 0 picks a project file, and
 * page 1 lists what to do with each configuration. Moving forward to page 1 rejects a project
 * already in the workspace, loads the file and fills the list. The list model holds, per row, the
 * name (0), action text (1), ConfigAction object (2), editable flag (3) and description (4). The
 * ActionViewRenderer edits column 1 and the edits go back into the shared ConfigAction objects,
 * which the Controller reads through Actions after Run.
 */
using System;
using System.IO;
using System.Collections;
using Gtk;
using Glade;

using sol;
using solManager.Workspace;

using solManager.Utils.AddExistingProjectWizard.ActionView;

namespace solManager.Utils.AddExistingProjectWizard
{
    public class View : Wizard
    {
        [Glade.Widget] private Gtk.Entry prjentry;

        [Glade.Widget] private Gtk.FileChooserWidget filechooser;

        [Glade.Widget]
        Gtk.TreeView configsetupview;
        Gtk.ListStore configsStore;

        ActionView.ActionViewRenderer actionViewRenderer = null;

        private solManager.Workspace.Controller controller;

        private Project project = null;
        private string projectFile = null;

        /// <summary>
        /// Holds the same ConfigAction objects as store column 2, in row order, so edits made
        /// through the store are visible through Actions.
        /// </summary>
        private ArrayList actions = null;

        // libglade builds only widgets of the classes that GTK has registered
        static View()
        {
            GLib.GType fileChooser = Gtk.FileChooserWidget.GType;
        }

        /// <summary>
        /// The base constructor loads the Glade widgets and binds the fields before this body runs,
        /// so filechooser and configsetupview are usable here.
        /// </summary>
        public View(solManager.Workspace.Controller controller)
            :base(Util.GetResourceName("solManager.Resources.AddExistingProjectWizard.addexistingprjwizard.glade"),"addexistingprjdialog")
        {
            this.controller = controller;

            FileFilter filter = new FileFilter();
            filter.Name = "Sol Projects";
            filter.AddPattern("*.sp");
            filechooser.AddFilter(filter);
            
            filter = new FileFilter();
            filter.Name = "All files";
            filter.AddPattern("*");
            filechooser.AddFilter(filter);

            // Browsing starts in the workspace's working folder, the same folder the relative-path
            // check uses later.
            filechooser.SetCurrentFolder(controller.Workspace.WorkingFolder);
            filechooser.FileActivated += new EventHandler(on_filechooser_file_activated);

            initConfigView();
        }
       
        private void initConfigView()
        {
            
            configsStore = new Gtk.ListStore(typeof(string), typeof(string), typeof(Controller.ConfigAction), 
                                             typeof(bool), typeof(string));

            configsetupview.Model = configsStore;
            
            Gtk.CellRenderer renderer0 = new Gtk.CellRendererText();

            TreeViewColumn column0 = new Gtk.TreeViewColumn();
            column0.Title = "Configuration";
            column0.PackStart(renderer0, true);
            
            column0.AddAttribute(renderer0, "text", 0);
               

            configsetupview.AppendColumn(column0);

            actionViewRenderer = new ActionViewRenderer();
            TreeViewColumn column1 = new Gtk.TreeViewColumn();
            column1.Title = "Action";
            column1.PackStart(actionViewRenderer, true);
            column1.AddAttribute(actionViewRenderer, "text", 1);
            
            // Only rows whose column 3 is true can be edited; fillConfigs sets it when an action
            // has more than one allowed choice.
            column1.AddAttribute(actionViewRenderer, "editable", 3);

            configsetupview.AppendColumn(column1);
            actionViewRenderer.Edited += new ActionViewRenderer.EditedHandler(actionViewRenderer_Edited);

            Gtk.CellRenderer renderer2 = new Gtk.CellRendererText();
            TreeViewColumn column2 = new Gtk.TreeViewColumn();
            column2.Title = "Description";
            column2.PackStart(renderer2, true);
            
            column2.AddAttribute(renderer2, "text", 4);
            
            configsetupview.AppendColumn(column2);

        }

        /// <summary>
        /// Activating a file copies its path into the entry and recomputes the buttons, since Next
        /// on page 0 depends on that path.
        /// </summary>
        protected void on_filechooser_file_activated(object o, EventArgs args)
        {
            prjentry.Text = filechooser.Filename;
            updateStatus();
        }

        
        /// <summary>
        /// Maps the chosen text back to an Action through ActionText, then rewrites column 1 from
        /// the object, so a text that matches no choice shows the previous action again.
        /// </summary>
        private void actionViewRenderer_Edited(object sender, ActionViewRenderer.EditedArgs args)
        {
            TreeIter iter;
            if (configsStore.GetIter(out iter, new TreePath(args.Path)))
            {
                Controller.ConfigAction crtAction = (Controller.ConfigAction) configsStore.GetValue(iter, 2);
                crtAction.ActionText = args.NewText;
                configsStore.SetValue(iter, 1, crtAction.ActionText);
            }
        }

        /// <summary>
        /// Next on page 0 needs a non-empty path that names an existing file.
        /// </summary>
        public override bool isNextEnabled(int currentPage)
        {
            switch (currentPage)
            {
                case 0:
                    if (prjentry.Text.Length > 0 && File.Exists(prjentry.Text))
                        return true;
                    return false;
                default:
                    return base.isNextEnabled(currentPage);
            }
        }

        /// <summary>
        /// Returning false vetoes the move, so Wizard.activatePage keeps the current page. Moving
        /// back onto page 1 returns true without reloading or refilling.
        /// </summary>
        public override bool beforePageActivated(int pagenumber, Direction dir)
        {
            switch (pagenumber)
            {
                case 1: //configsetup page
                    switch (dir)
                    {
                        case Direction.Forward:
                            try
                            {
                                // Both paths are converted to SOL form, and the file's path
                                // relative to the working folder is compared with each registered
                                // project's relative path joined with its name; a match is
                                // rejected as a duplicate.
                                string rel = Util.GetRelativePath(Util.ConvertToSOLPath(
                                                controller.Workspace.WorkingFolder),
                                                Util.ConvertToSOLPath(prjentry.Text));

                                for (int i = 0; i < controller.Workspace.NumProjects; i++)
                                    if (Util.Combine(controller.Workspace.getProjectRecord(i).RelativePath,
                                                 controller.Workspace.getProjectRecord(i).Name) == rel)
                                    {
                                        throw new sol.Exception("Selected project already registered in workspace");
                                    }
                                
                                // projectFile is set only after Load succeeds, so FileName never
                                // names a project that failed to load.
                                project = Project.Load(prjentry.Text);
                                projectFile = prjentry.Text;
                            }
                            catch (sol.Exception x)
                            {
                                MsgBox.Show(MsgBox.Type.Error, MsgBox.ButtonSet.Ok,
                                    "Unable to proceed with selected project:\n{0}", x.Message);
                                return false;
                            }
                            catch (System.Exception x)
                            {
                                MsgBox.Show(MsgBox.Type.Error, MsgBox.ButtonSet.Ok,
                                    "System error. Unable to proceed with selected project:\n{0}", x.Message);
                                return false;
                            }

                            fillConfigs();

                            break;
                    }
                    return true;

            }
            return base.beforePageActivated(pagenumber, dir);
        }

        /// <summary>
        /// Rebuilds the rows in two passes. The first pass covers the project's own configurations:
        /// those unknown to the workspace default to Keep with Keep|Remove allowed; those that lack
        /// a workspace subset default to New; the rest default to Keep. The second pass adds
        /// workspace configurations missing from the project as a fixed NewOverwrite.
        /// </summary>
        private void fillConfigs()
        {
            // project has been loaded by now
            
            configsStore.Clear();

            actions = new ArrayList();
            for (int i = 0; i < project.NumConfigProperties; i++)
            {
                string pName = project.getConfigPropertiesName(i);
                ConfigProperties properties = project.getConfigProperties(i);
                string message = "";
                
                Configuration conf = controller.Workspace.getConfiguration(pName);

                Controller.ConfigAction c = new Controller.ConfigAction();
                if (conf == null)  //project configurations no registered in workspace will be ignored
                {
                    c.Action = Controller.Action.Keep;
                    c.Mask = (int)(Controller.ActionMask.Keep | Controller.ActionMask.Remove);
                    message = "Not used by workspace";
                }
                else
                {
                    //configuration used by project must support the same subsets as in workspace
                    bool hasAll = true;
                    // A single missing subset is enough to mark the configuration incompatible.
                    foreach (string s in conf.Info.Subsets)
                    {
                        if (!properties.SupportedSets.Contains(s))
                        {
                            hasAll = false;
                            break;
                        }
                    }
                    if (hasAll)
                    {
                        c.Action = Controller.Action.Keep;
                        c.Mask = (int)(Controller.ActionMask.Keep | Controller.ActionMask.NewOverwrite | Controller.ActionMask.New);
                        message = "Ok";
                    }
                    else
                    {
                        c.Action = Controller.Action.New;
                        c.Mask = (int)(Controller.ActionMask.Keep | Controller.ActionMask.NewOverwrite | Controller.ActionMask.New);
                        message = "Incompatible configuration. Choosing \"Keep\" may result in wrong behaviour.";
                    }
                }
                c.Name = pName;

                // The editable flag is true when Values has more than one entry; for example, mask
                // Keep|NewOverwrite|New gives three choices and an editable row.
                configsStore.AppendValues(c.Name, c.ActionText, c, c.Values.Length > 1, message);
                
                actions.Add(c);
                
            }

            for (int i = 0; i < controller.Workspace.NumConfigs; i++) //adds configurations not mentioned in project
            {
                if (project.getConfigProperties(controller.Workspace.getConfiguration(i).Name) == null)
                {
                    Controller.ConfigAction ca = new Controller.ConfigAction();
                    ca.Name = controller.Workspace.getConfiguration(i).Name;
                    ca.Action = Controller.Action.NewOverwrite;
                    // Only one bit is set here, so Values has length 1, and the row below is not
                    // editable.
                    ca.Mask = (int)Controller.ActionMask.NewOverwrite;
                    string message = "New compatible configuration will be created";
                    configsStore.AppendValues(ca.Name, ca.ActionText, ca, ca.Values.Length > 1, message);
                    actions.Add(ca);
                    
                }
            }
        }

        public Controller.ConfigAction[] Actions
        {
            get
            {
                // Copies the list into a new array in row order; the ConfigAction objects inside
                // it are the same ones the store holds.
                return (Controller.ConfigAction[])actions.ToArray(typeof(Controller.ConfigAction));
            }
        }

        public Project Project
        {
            get
            {
                return project;
            }
        }

        /// <summary>
        /// Appended by the Controller to a configuration name when the New action renames the old
        /// properties.
        /// </summary>
        public string CopySuffix
        {
            get
            {
                return "_old";
            }
        }

        public string FileName
        {
            get
            {
                return projectFile;
            }
        }
        
    }
}
