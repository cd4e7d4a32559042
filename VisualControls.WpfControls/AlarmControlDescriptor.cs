/*
 * Describes the alarm control to the designer: its display name, the control type and factory, the
 * default rectangle manipulator, and a property list read from a new AlarmControlPropProxy.
 */
using System;
using NorleRel.Interfaces;
using System.Resources;
using System.Windows;
using VisualControls.WpfControls.Properties;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;

namespace VisualControls.WpfControls
{
    /// <summary>
    /// Registers the alarm display control with the designer.
    /// </summary>
    public class AlarmControlDescriptor : IVisualControlDescriptor
    {
        /// <summary>
        /// Must be set before PluginId is read, or that getter throws.
        /// </summary>
        public static Plugin Plugin { get; set; }

        public string Name
        {
            get { return "报警显示(新)"; }
        }

        public string PluginId
        {
            get { return Plugin.PluginId; }
        }

        public Type Type
        {
            get { return typeof(AlarmControl); }
        }

        public ManipulatorKind ManipulatorKind
        {
            get { return ManipulatorKind.DefaultRectangle; }
        }


        public UIElement CreateControl()
        {
            // Returns a new instance on every call; the descriptor keeps no reference to it.
            return new AlarmControl();
        }

        public object Tag
        {
            get;
            set;

        }
        public PropertyInfo[] PropertyInfos
        {
            get
            {
                // A new proxy is built on each read, so whatever its constructor needs must
                // already be in place.
                return new AlarmControlPropProxy().PropertyInfos;
            }
        }
    }
}
