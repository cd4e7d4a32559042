/*
 * Describes the channel-driven progress bar to the designer. It gives a display name, the
 * ProgressBarExControl type and the default rectangle manipulator, and creates new instances on
 * demand. Its property-grid entries come from a ProgressBarExControlPropProxy built fresh on every
 * read.
 */
using System;
using NorleRel.Interfaces;
using System.Resources;
using System.Windows;
using VisualControls.WpfControls.Properties;
using NorleRel.Common;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;

namespace VisualControls.WpfControls
{
    public class ProgressBarExControlDescriptor : IVisualControlDescriptor
    {
        public static Plugin Plugin { get; set; }

        public string Name
        {
            get { return "模拟量棒图(html支持)"; }

        }

        public string PluginId
        {
            // The static Plugin has to be assigned before this is read, or a
            // NullReferenceException follows.
            get { return Plugin.PluginId; }
        }

        public Type Type
        {
            get { return typeof(ProgressBarExControl); }
        }

        public ManipulatorKind ManipulatorKind
        {
            get { return ManipulatorKind.DefaultRectangle; }
        }


        public UIElement CreateControl()
        {
            return new ProgressBarExControl();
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
                return new ProgressBarExControlPropProxy().PropertyInfos;

            }
            }
    }
}
