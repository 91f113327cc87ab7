/*
 * Drives multi-page dialogs loaded from Glade, built around a Notebook and Prev, Next and Cancel
 * buttons. Each move goes through nextPage or prevPage, the get*PageIndex hooks,
 * beforePageActivated (which may veto), setting the page, onPageActivated and then updateStatus,
 * which queries isPrevEnabled and isNextEnabled. Next on the last page responds Ok instead of
 * moving. Run pumps the main loop until a non-zero response arrives and maps it to Ok or Cancel.
 */
using System;
using Gtk;
using Glade;

using sol;

namespace solManager.Utils
{
    public class Wizard
    {
        public enum Result
        {
            Ok = 0,
            Cancel = 1
        }

        public enum Direction
        {
            Forward,
            Backward
        }

        [Glade.Widget] protected Notebook pages = null;
        [Glade.Widget] protected Button buttonPrev = null;
        [Glade.Widget] protected Button buttonNext = null;
        [Glade.Widget] protected Button buttonCancel = null;

        private Dialog wizard;

        /// <summary>
        /// Set by wizard_Response and polled by Run's loop, which ends once it is true.
        /// </summary>
        private volatile bool bExited;
        private int responseType;

        public Wizard(string resource, string toplevel)
        {
            bExited = false;
            responseType = 0;

            Glade.XML xml = new Glade.XML(null, Util.GetResourceName(resource), toplevel, null);
            // Autoconnect binds the [Glade.Widget] fields and on_* handlers here, before
            // updateStatus reads the notebook and buttons.
            xml.Autoconnect(this);

            wizard = (Dialog)xml.GetWidget(toplevel);
            wizard.ShowAll();
            updateStatus();
        }

        public Result Run()
        {
            wizard.DeleteEvent += new DeleteEventHandler(wizard_DeleteEvent);
            wizard.Response += new ResponseHandler(wizard_Response);

            while (!bExited)
            {
                // Blocks for one event at a time, so Run returns only after a response handler
                // sets bExited.
                Gtk.Application.RunIteration(true);
            }

            wizard.Hide();
                
            // Only Ok counts as success; Cancel, window deletion and any other non-zero response
            // give Result.Cancel.
            if (responseType == (int)ResponseType.Ok)
                return Result.Ok;

            return Result.Cancel;
        }

        public virtual bool isPrevEnabled(int currentPage)
        {
            return true;
        }

        public virtual bool isNextEnabled(int currentPage)
        {
            return true;
        }

        /// <summary>
        /// Clamps to the last page; for example, with 3 pages, current page 2 yields 3, which is
        /// out of range, so 2 is returned.
        /// </summary>
        public virtual int getNextPageIndex(int currentPage)
        {
            currentPage++;

            if (currentPage <= pages.NPages - 1)
                return currentPage;

            return pages.NPages - 1;
        }
 
        public virtual int getPrevPageIndex(int currentPage)
        {
            // Clamps at the first page, so moving back from page 0 stays on 0.
            currentPage--;

            if (currentPage >= 0)
                return currentPage;
            return 0;
        }

        public virtual bool beforePageActivated(int pagenumber, Direction dir)
        {
            return true;
        }

        public virtual void onPageActivated(int pagenumber, Direction dir)
        {
        }

        public void prevPage()
        {
            activatePage(this.getPrevPageIndex(pages.Page), Direction.Backward);            
        }

        public void nextPage()
        {
            // On the last page Next works as Finish: it responds Ok without calling
            // beforePageActivated.
            if (pages.CurrentPage == pages.NPages - 1)
            {
                wizard.Respond(ResponseType.Ok);
            }
            else
                activatePage(this.getNextPageIndex(pages.Page), Direction.Forward);

        }

        public void activatePage(int pagenumber, Direction dir)
        {
            // A veto leaves the page unchanged, but the buttons are still refreshed.
            if (beforePageActivated(pagenumber, dir))
            {
                pages.Page = pagenumber;
                this.onPageActivated(pagenumber, dir);
            }
            this.updateStatus();
        }

        protected void updateStatus()
        {
            // Prev is always disabled on the first page, whatever isPrevEnabled returns.
            if (pages.CurrentPage == 0)
            {
                buttonPrev.Sensitive = false;
            }
            else
            {
                buttonPrev.Sensitive = this.isPrevEnabled(pages.CurrentPage);
            }
            buttonNext.Sensitive = this.isNextEnabled(pages.CurrentPage);

            if (pages.CurrentPage == pages.NPages - 1)
            {
                // The label follows the rule in nextPage, where Next on the last page finishes.
                buttonNext.Label = "Finish";
            }
            else
                buttonNext.Label = "Next";
        }


        protected void on_buttonPrev_clicked(object o, EventArgs evt)
        {
            prevPage();
        }

        protected void on_buttonNext_clicked(object o, EventArgs evt)
        {
            nextPage();
        }

        protected void on_buttonCancel_clicked(object o, EventArgs evt)
        {
            wizard.Respond(ResponseType.Cancel);
            wizard.Hide();
        }

        private void wizard_DeleteEvent(object o, DeleteEventArgs args)
        {
            // Deletion is routed through Respond, so Run's loop ends and returns Cancel.
            wizard.Respond(ResponseType.DeleteEvent);
        }

        private void wizard_Response(object o, ResponseArgs args)
        {
            responseType = (int)args.ResponseId;
            // GTK's Ok, Cancel and DeleteEvent response values are all non-zero, so each of them
            // ends the loop; a response of 0 is ignored.
            if (responseType != 0)
                bExited = true;
        }
    }
}
