/*
 * Runs the new-configuration wizard. On Ok it renames the selected configuration, adds it to the
 * workspace and returns true. When a source configuration is chosen, its workspace-level
 * properties are copied key by key into new properties for the new name. With the copy-all flag
 * set, each project's properties for the source are copied the same way; on Cancel nothing changes
 * and false is returned.
 */
using Gtk;

using sol;
using solManager.Workspace;

namespace solManager.Utils.NewConfigWizard
{
    public class Controller
    {
        private View view;
        private solManager.Workspace.Controller controller;

        public Controller(solManager.Workspace.Controller controller)
        {
            this.controller = controller;
            view = new View(controller);
        }

        public bool run()
        {
            if (view.Run() == Wizard.Result.Ok)
            {
                Configuration conf = view.getSelectedConfiguration();
                Configuration source = view.getSourceConfiguration();
                string newName = view.getNewConfigName();
                bool copyAll = view.getCopyAllFlag();

                // The configuration object returned by the view is renamed and added itself, not
                // copied.
                conf.Name = newName;
                controller.Workspace.addConfiguration(conf);

                if (source != null)
                {
                    ConfigProperties cp = controller.Workspace.getConfigProperties(source.Name);

                    // Fresh properties are created from the new configuration and filled key by
                    // key, so the source's property set is not shared with the new one.
                    ConfigProperties p = conf.createConfigProperties();
                    foreach (Map.Pair pair in cp.Properties.pairs)
                    {
                        p.SetProperty((string)pair.Key, (string)pair.Value);
                    }

                    controller.Workspace.addConfigProperties(newName, p);

                    if (copyAll)
                    {
                        for (int i = 0; i < controller.Workspace.NumProjects; i++)
                        {
                            Project pr = controller.Workspace.getProject(i);
                            ConfigProperties pRes = pr.getConfigProperties(source.Name);
                            // Projects that have no properties for the source configuration are
                            // skipped.
                            if (pRes != null)
                            {
                                p = conf.createConfigProperties();
                                foreach (Map.Pair pair in pRes.Properties.pairs)
                                {
                                    p.SetProperty((string)pair.Key, (string)pair.Value);
                                }
                                pr.addConfigProperties(newName, p);
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public static bool Run(solManager.Workspace.Controller controller)
        {
            Controller ctrl = new Controller(controller);
            return ctrl.run();
        }
    }
}
