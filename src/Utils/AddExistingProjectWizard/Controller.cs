/*
 * Runs the add-existing-project wizard and applies the user's per-configuration choices to the
 * loaded project. ConfigAction pairs a configuration name with a chosen Action and a bitmask of
 * allowed actions; each Action value is also the index of its display text, and each ActionMask
 * bit decides whether Values offers that text. run shows the View; only on Ok does it read the
 * View's Actions and Project and change the project's configuration properties for each entry. It
 * then saves the project to the chosen file, adds that file to the workspace and invalidates the
 * workspace controller.
 */
using System;
using System.Collections;

using sol;
using solManager.Workspace;

namespace solManager.Utils.AddExistingProjectWizard
{
    public class Controller
    {
        private View view;
        private solManager.Workspace.Controller controller;

        /// <summary>
        /// The numeric values index the actions text array in ConfigAction, so reordering either
        /// one changes which text each action shows.
        /// </summary>
        public enum Action
        {
            Keep = 0,
            Remove = 1,
            NewOverwrite = 2,
            New = 3
        }

        /// <summary>
        /// One bit per Action, combined with | to build the allowed set, e.g. Keep|Remove = 0x3.
        /// </summary>
        public enum ActionMask
        {
            Keep = 0x1,
            Remove = 0x2,
            NewOverwrite = 0x4,
            New = 0x8
        }

        public class ConfigAction
        {
            private string name = null;

            private Action action = Action.Keep;
            private int actionMask = 0;
            /// <summary>
            /// The order must match the Action enum, because ActionText converts between the two by
            /// index.
            /// </summary>
            private string[] actions =new string[] { "Keep unchanged", "Remove", "Create new (overwrite old)", "Create new (rename old)" };

            public ConfigAction()
            {
            }

            public Action Action
            {
                get
                {
                    return action;
                }
                set
                {
                    action = value;
                }
            }

            public string ActionText
            {
                get
                {
                    // Casts the enum to an index, e.g. Action.NewOverwrite (2) gives "Create new
                    // (overwrite old)".
                    return actions[(int)action]; 
                }
                set
                {
                    // Searches the texts in order; a text that matches none leaves action
                    // unchanged.
                    int i = 0;
                    while (i < actions.Length)
                    {
                        if (actions[i] == value)
                        {
                            action = (Action)i;
                            break;
                        }
                        i++;
                    }
                }
            }

            public int Mask
            {
                get
                {
                    return actionMask;
                }
                set
                {
                    actionMask = value;
                }
            }

            /// <summary>
            /// Builds the texts allowed by the mask in enum order; for example, mask 0xD
            /// (Keep|NewOverwrite|New) gives three entries, and mask 0 gives an empty array.
            /// </summary>
            public string[] Values
            {
                get
                {
                    ArrayList actions = new ArrayList();
                    if ((actionMask & (int)ActionMask.Keep) != 0) actions.Add(this.actions[(int)Action.Keep]);
                    if ((actionMask & (int)ActionMask.Remove) != 0) actions.Add(this.actions[(int)Action.Remove]);
                    if ((actionMask & (int)ActionMask.NewOverwrite) != 0) actions.Add(this.actions[(int)Action.NewOverwrite]);
                    if ((actionMask & (int)ActionMask.New) != 0) actions.Add(this.actions[(int)Action.New]);
                    return (string[]) actions.ToArray(typeof(string));
                }
            }

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

        }

        public Controller(solManager.Workspace.Controller controller)
        {
            view = new View(controller);
            this.controller = controller;
        }

        /// <summary>
        /// Returns true only when the wizard ends with Ok; on Cancel the project and workspace are
        /// left untouched.
        /// </summary>
        public bool run()
        {
            if (view.Run() == Wizard.Result.Ok)
            {
                ConfigAction[] cac = view.Actions;

                sol.Project p = view.Project;

                foreach(ConfigAction c in cac)
                {
                    switch (c.Action)
                    {
                        case Action.Keep:
                            break;

                        // Renames any existing properties before adding fresh ones. With name
                        // "Debug" and suffix "_old", the old entry becomes "Debug_old"; if that
                        // exists, "{0}" is appended and the first free "Debug_old0", "Debug_old1",
                        // ... is used.
                        case Action.New:
                            if (p.getConfigProperties(c.Name) != null)
                            {
                                ConfigProperties cp = p.getConfigProperties(c.Name);
                                p.removeConfigProperties(c.Name);
                                string copy = c.Name + view.CopySuffix;
                                if (p.getConfigProperties(copy) != null)
                                    copy = copy + "{0}";

                                int i = 0;
                                while (p.getConfigProperties(String.Format(copy, i)) != null) i++;
                                copy = String.Format(copy, i);
                                p.addConfigProperties(copy, cp);
                            }
                            // fillConfigs offers New and NewOverwrite only for names that have a
                            // workspace configuration, so the properties can be created from it.
                            p.addConfigProperties(c.Name, controller.Workspace.getConfiguration(c.Name).createConfigProperties());
                            break;

                        case Action.NewOverwrite:
                            if (p.getConfigProperties(c.Name) != null)
                                p.removeConfigProperties(c.Name);
                            p.addConfigProperties(c.Name, controller.Workspace.getConfiguration(c.Name).createConfigProperties());
                            break;

                        case Action.Remove:
                            p.removeConfigProperties(c.Name);
                            break;

                    }
                }

                // The project is saved before it is added, and the workspace receives the file
                // path rather than the object.
                p.save(view.FileName);
                p = null;
                
                controller.Workspace.addProject(view.FileName);
                Log.Get().message("Added project {0} to the workspace", view.FileName);
                // Invalidates the workspace controller once the new project has been added.
                controller.invalidate();
                return true;
            }
            return false;
        }
    }
}
