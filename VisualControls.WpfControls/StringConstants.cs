/*
 * Holds plugin-wide static strings. The plugin name and the property command name are copied from
 * StringResource when the class is first initialized.
 */
using System;

namespace VisualControls.WpfControls
{
	public abstract class StringConstants
	{
		public static String  PluginName = StringResource.PluginName;

		public static String PluginId = "wpfcontrols_plug";

		public static String PropertyCommandName = StringResource.PropertyCommandName;

		public static String ControlGroupName = "Controls";
		
	}
}
