using sol;

namespace solManager.Workspace.DepsManager
{
	public class Controller
	{
		View view;

		public Controller(sol.Workspace workspace, sol.Project project)
		{
			// The view fills the project lists while it is built, so the project can be selected
			// only after that.
			view = new solManager.Workspace.DepsManager.View (workspace);
			view.setActiveProject (project);
		}

		public void run() {
			view.run();
		}

		public bool Changed {
			/*If some change was made to the workspace*/
			get { return view.Changed; }
		}
	}
}
