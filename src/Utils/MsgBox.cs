/*
 * Shows a modal GTK message box and maps its answer back to this class's own Response values, so
 * callers never handle GTK response codes. The full Show converts Type and ButtonSet to their GTK
 * equivalents, formats the text, runs the dialog until it returns, destroys it and translates the
 * result; the short Show is an Ok-only information box.
 */
using System;
using Gtk;

namespace solManager.Utils
{

	internal class MsgBox
	{
		#region enums
		
		
		public enum Response
		{
			Cancel,
			Ok,
			Yes,
			No,
			Close
		};
		
		public enum ButtonSet
		{
			Ok,
			OkCancel,
			YesNo,
			Close
		};
		
		
		public enum Type
		{
			Default,
			Information,
			Question,
			Exclamation,
			Error
		};
		
		#endregion
		
		
		// Static methods
		
		
		public static MsgBox.Response Show( MsgBox.Type type, MsgBox.ButtonSet buttons, string message, params object[] args )
		{
			// convert input types
			MessageType gtk_typesel = MessageType.Info;
			// Type.Default has no case and keeps the Info icon set above.
			switch (type)
			{
				case MsgBox.Type.Information:	gtk_typesel = MessageType.Info; break;
				case MsgBox.Type.Question:		gtk_typesel = MessageType.Question;break;
				case MsgBox.Type.Exclamation:	gtk_typesel = MessageType.Warning;break;
				case MsgBox.Type.Error:			gtk_typesel = MessageType.Error;break;
			}
			
			ButtonsType gtk_buttons = ButtonsType.Ok;// default
			switch (buttons)
			{
				case MsgBox.ButtonSet.Ok:		gtk_buttons = ButtonsType.Ok; break;
				case MsgBox.ButtonSet.OkCancel:	gtk_buttons = ButtonsType.OkCancel; break;
				case MsgBox.ButtonSet.YesNo:	gtk_buttons = ButtonsType.YesNo; break;
				case MsgBox.ButtonSet.Close:	gtk_buttons = ButtonsType.Close; break;
			}
			
			// The message always goes through string.Format, even from the short overload, so
			// literal braces must be written as {{ and }}.
			string formatted = string.Format(message, args);
			
			MessageDialog msgbox = new MessageDialog(
				null,
				DialogFlags.DestroyWithParent,
				gtk_typesel,
				gtk_buttons,
				formatted);
			
			int response = msgbox.Run();
			msgbox.Destroy();
			
			if (response == (int)Gtk.ResponseType.Ok) return MsgBox.Response.Ok;
			else if (response == (int)Gtk.ResponseType.Cancel) return MsgBox.Response.Cancel;
			else if (response == (int)Gtk.ResponseType.Yes) return MsgBox.Response.Yes;
			else if (response == (int)Gtk.ResponseType.No) return MsgBox.Response.No;
			else if (response == (int)Gtk.ResponseType.Close) return MsgBox.Response.Close;
			
			// Any response not listed above is reported as Ok.
			return MsgBox.Response.Ok; // default
		}
		
		public static MsgBox.Response Show( string message, params object[] args)
		{
			return Show(MsgBox.Type.Information, MsgBox.ButtonSet.Ok, message, args);
		}
	}

}
