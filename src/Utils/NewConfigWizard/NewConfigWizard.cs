/*
 * Drives a wizard that collects what is needed to create a new configuration: its type, an
 * optional existing configuration to copy from, and a name. The constructor fills the type list
 * from the plugin manager; choosing a type refills the list of source configurations that the
 * workspace controller reports as compatible, and enables or disables the copy option. The getters
 * return the widgets' current state.
 */
using System;
using Gtk;
using Glade;
using GLib;

namespace solManager.Utils.NewConfigWizard
{
	public class View : Wizard
	{
		
		#region local vars
		
		// widgets

			// config page
		[Widget] Gtk.ComboBox 	combobox_ConfigType;
		[Widget] Gtk.Label 		label_Description;
			
			// source page
		[Widget] Gtk.RadioButton radio_TemplateDefault;
		[Widget] Gtk.RadioButton radio_TemplateCopy;
		[Widget] Gtk.ComboBox 	combobox_SourceConfig;
		[Widget] Gtk.CheckButton checkbox_OnlyWorkspace;
			
			// name page
		[Widget] Gtk.Entry 		entry_ConfigName;

			// others
        solManager.Workspace.Controller controller;
		
		/// <summary>
		/// Both stores hold a display string in column 0, which the combo boxes render, and the
		/// Configuration object in column 1, which the getters return.
		/// </summary>
		ListStore storeConfigs;
		ListStore storeSources;

		#endregion
		
		#region constructors
		
		public View(solManager.Workspace.Controller controller) : base(sol.Util.GetResourceName("solManager.Resources.NewConfigWizard.newconfigwizard.glade"),"dialogWiz")
		{
            this.controller = controller;
			
			storeConfigs = new ListStore(typeof(string), typeof(sol.Configuration));
			storeSources = new ListStore(typeof(string), typeof(sol.Configuration));
			
			// config page
			CellRendererText cell_config1 = new CellRendererText();
			combobox_ConfigType.Clear();
			combobox_ConfigType.Model = storeConfigs;
			combobox_ConfigType.PackStart(cell_config1, true);
			combobox_ConfigType.AddAttribute(cell_config1, "text", 0);
			
			// source page
			combobox_SourceConfig.Model = storeSources;
			combobox_SourceConfig.PackStart(cell_config1, true);
			combobox_SourceConfig.AddAttribute(cell_config1, "text", 0);
			radio_TemplateCopy.Sensitive = true;
			
			
			// The Changed handler is attached before Active is set to 0 below, so that first
			// selection already fills the source list.
			combobox_ConfigType.Changed += new EventHandler(on_combobox_ConfigType_changed);
			// install event handler for template selectors (this is a bad bad way)
			radio_TemplateDefault.Toggled += new EventHandler(radio_Template_Toggled);
			radio_TemplateCopy.Toggled += new EventHandler(radio_Template_Toggled);
			
			
			
			// fill comboboxes
			int size = sol.Plugins.Manager.Get().NumConfigs;
			for ( int i = 0; i < size; i++)
			{
				// Each plugin configuration index yields one row: its description text and the
				// Configuration returned by createConfiguration for that index.
				storeConfigs.AppendValues(sol.Plugins.Manager.Get().getConfigDescription(i), sol.Plugins.Manager.Get().createConfiguration(i));
			}
			
			// do some default settings
			combobox_ConfigType.Active = 0;
			
			label_Description.Text = "Test description";
		}
		
		#endregion
		
		#region event handlers

		
		// newtype_combobox - newtype_combobox - newtype_combobox - newtype_combobox - newtype_combobox - newtype_combobox 
		
        protected void on_combobox_ConfigType_changed(object o, EventArgs evt)
		{
			
			TreeIter iter;
			if (combobox_ConfigType.GetActiveIter(out iter))
			{
				sol.Configuration config = (sol.Configuration)storeConfigs.GetValue(iter, 1);
				
				// The old sources are cleared first, so switching types never leaves entries from
				// the previous type.
				storeSources.Clear();
				sol.Configuration[] comps = controller.getCompatibleConfigs(config);
				if (comps.Length > 0)
				{
					for (int i = 0; i < comps.Length; i++)
					{
						string combocomp = comps[i].Name;
						// Sources with only partial compatibility stay selectable but are marked
						// in their display text; column 1 still holds the plain Configuration.
						if (config.isCompatible(comps[i]) == sol.Compatibility.Partial) combocomp += " (* Partially compatible)";
						storeSources.AppendValues(combocomp, comps[i]);
					}
					combobox_SourceConfig.Active = 0;
					radio_TemplateCopy.Sensitive = true;
					// The source combo and the workspace-only checkbox follow the copy radio, so
					// they stay disabled while the default template is chosen.
					combobox_SourceConfig.Sensitive = radio_TemplateCopy.Active;
					checkbox_OnlyWorkspace.Sensitive = radio_TemplateCopy.Active;
				}
				else
				{
					radio_TemplateCopy.Sensitive = false;
					combobox_SourceConfig.Sensitive = false;
					checkbox_OnlyWorkspace.Sensitive = false;
				}
					
			}
		}
		
		// - - - - - - - - - - - - - - - - - - - - - - - - - - - -  - - - - - 
		
		private void radio_Template_Toggled(object sender, EventArgs e)
		{
			combobox_SourceConfig.Sensitive = radio_TemplateCopy.Active;
			checkbox_OnlyWorkspace.Sensitive = radio_TemplateCopy.Active;
		}
		
		#endregion
		
		#region wizard specific methods
		
		public sol.Configuration getSelectedConfiguration()
        {
			// iter for newconfig_combo
			TreeIter iter;
			combobox_ConfigType.GetActiveIter(out iter);
			
			return (sol.Configuration)storeConfigs.GetValue(iter, 1);
        }

        public string getNewConfigName()
        {
            return entry_ConfigName.Text;
        }


        public sol.Configuration getSourceConfiguration()
        {
			// iter for source_combo
			TreeIter iter;
			// Null means there is no copy source: either the default template is chosen, or no
			// source row is active.
			if (radio_TemplateCopy.Active && combobox_SourceConfig.GetActiveIter(out iter))
			{
				return (sol.Configuration)storeSources.GetValue(iter, 1);
			}
			else
				return null;
        }

        public bool getCopyAllFlag()
        {
            // The checkbox asks for the workspace only, so the copy-all flag is its inverse.
            return !checkbox_OnlyWorkspace.Active;
        }
        #endregion
	}
}
