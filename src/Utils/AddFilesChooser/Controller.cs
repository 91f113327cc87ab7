/*
 * Wraps the multi-file chooser View; the static helpers build one, run it and return the chosen
 * paths, or null when the dialog is not confirmed.
 */
namespace solManager.Utils.AddFilesChooser
{
    public class Controller
    {
        private View view;

        public Controller(string label, string defaultPath)
        {
            view = new View(label, defaultPath);
        }

        public string[] Run()
        {
            return view.Run();
        }

        public static string[] AddFiles(string label, string defaultPath)
        {
            Controller controller = new Controller(label, defaultPath);
            return controller.Run();
        }

        public static string[] AddFiles(string label)
        {
            // A null default path leaves the dialog's own starting folder unchanged.
            Controller controller = new Controller(label, null);
            return controller.Run();
        }
    }
}
