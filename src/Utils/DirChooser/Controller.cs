/*
 * Wraps the folder chooser View; Show creates one, optionally sets its initial folder, runs it and
 * returns the chosen folder, or null when cancelled.
 */
namespace solManager.Utils.DirChooser
{
    public class Controller
    {
        private View view;

        public Controller(string title)
        {
            view = new View(title);
        }

        public string run()
        {
            return view.run();

        }

        public string InitialFolder
        {
            get
            {
                return view.InitialFolder;
            }
            set
            {
                view.InitialFolder = value;
            }
        }

        public static string Show(string title, string initialFolder)
        {
            Controller controller = new Controller(title);
            // This must be set before run, because the View applies the start folder only when run
            // is called.
            controller.InitialFolder = initialFolder;
            return controller.run();
        }

        public static string Show(string title)
        {
            Controller controller = new Controller(title);
            return controller.run();
        }

    }
}
