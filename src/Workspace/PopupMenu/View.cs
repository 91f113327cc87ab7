/*
 * Turns a list of Controller.MenuItem definitions into a Gtk.Menu for one selection and shows it
 * on request. Entry states are evaluated once, when the menu is built.
 */
using Gtk;

using solManager;
using solManager.Utils;

namespace solManager.Workspace.PopupMenu
{
	public class View
	{
		Gtk.Menu	menu;
		
		/// <summary>
		/// Returns null for None and for any unmapped value, which leaves the entry without an
		/// image.
		/// </summary>
		Gtk.Image getStockImage(Controller.MenuIcon icon) {
			string stockID=null;
			
			switch( icon ) {
				case Controller.MenuIcon.None	:	return null;
				case Controller.MenuIcon.Add	:	stockID=Gtk.Stock.Add;			break;
				case Controller.MenuIcon.Remove	:	stockID=Gtk.Stock.Remove;		break;
				case Controller.MenuIcon.New	:	stockID=Gtk.Stock.New;			break;
				case Controller.MenuIcon.Open	:	stockID=Gtk.Stock.Open;			break;
				case Controller.MenuIcon.Close	:	stockID=Gtk.Stock.Close;			break;
				case Controller.MenuIcon.Cut		:	stockID=Gtk.Stock.Cut;			break;
				case Controller.MenuIcon.Copy	:	stockID=Gtk.Stock.Copy;			break;
				case Controller.MenuIcon.Paste	:	stockID=Gtk.Stock.Paste;		break;
				case Controller.MenuIcon.Settings:	stockID=Gtk.Stock.Preferences;	break;
				
				default						:return null;
			}
			
			return new Gtk.Image(stockID,Gtk.IconSize.Menu);
		}
		
		/// <summary>
		/// An entry ends up disabled when its state handler returns Disabled or when it has no
		/// Handler. Example: Paste with one node selected gets Normal from update_NoMultiple but is
		/// still disabled for lacking a handler.
		/// </summary>
		public View(Controller.MenuItem[] items,object[] objs) {
			menu=new Gtk.Menu();
			
			for( int i=0; i<items.Length; i++ ) {
				if( items[i].Label=="-" ) {
					menu.Append(new Gtk.SeparatorMenuItem());
				} else {
					Gtk.ImageMenuItem	mi=new Gtk.ImageMenuItem(items[i].Label);
					mi.Image=getStockImage(items[i].Icon);
					
					if( items[i].Handler!=null )
						mi.Activated+=items[i].Handler;
						
					Controller.MenuState	state=Controller.MenuState.Normal;
					
					if( items[i].StateHandler!=null )
						state=items[i].StateHandler(items[i],objs);
					
					switch( state ) {
					case Controller.MenuState.Disabled	:
						mi.Sensitive=false;
						break;
					}
					
					if( items[i].Handler==null )
						mi.Sensitive=false;
					
					menu.Append(mi);
				}
			}
		}
		
		public void popup() {
			// ShowAll is needed because appended child items are not visible on their own.
			menu.ShowAll();
			menu.Popup();
		}
	}
}
