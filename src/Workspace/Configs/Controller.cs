/*
 * Collects the workspace's configurations and the projects drawn from a mixed list of selected
 * objects, then builds a View on itself that the caller shows through Run. Changed asks that view
 * whether anything was edited, so it only means something after Run.
 */
using sol;
using solManager.Utils;

namespace solManager.Workspace.Configs
{
	public class Controller
	{
		private View			view;
		
		private Configuration[]	configs;
		private Project[]		projects;
		private sol.Workspace			workspace;
		
		public Controller(Workspace.Controller controller, object[] objects)
		{
			configs = controller.Workspace.getConfigurations();
			
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			// A project record is unwrapped to its Project, a Project is kept as is, and any other
			// kind of object is dropped without notice.
			foreach(object obj in objects) {
				if(obj is sol.Workspace.ProjectRecord)
					list.Add((obj as sol.Workspace.ProjectRecord).Project);
				else if(obj is Project)
					list.Add(obj);
			}
			projects = (Project[])list.ToArray(typeof(Project));
			workspace = controller.Workspace;
			
			view = new View(this);
		}
		
		public void setInitialConfigs(string[] configs)
		{
			view.setInitialConfigs(configs);
		}
		
		public void Run()
		{
			view.Run();
		}
		
		public Configuration[] Configs {
			get { return configs; }
		}
		
		public Project[] Projects {
			get { return projects; }
		}
		
		public sol.Workspace Workspace {
			get { return workspace; }
		}
		
		public bool Changed {
			get { return view.Changed; }
		}
	}
}
