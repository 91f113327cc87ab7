/*
 * Forwards log-window operations to its View; message appends a newline so each call adds one
 * line.
 */
namespace solManager.Utils.LogImp
{
    public class Controller
    {
        private View view;

        public Controller()
        {
            view = new View();
        }

        public void hide()
        {
            view.hide();
        }

        public void show()
        {
            view.show();
        }

        public void clear()
        {
            view.clear();
        }

        public void message(string msg)
        {
            view.message(msg + "\n");
        }

        public void saveSettings()
        {
            view.saveSettings();
        }

        public void restoreSettings()
        {
            view.restoreSettings();
        }
    }
}
