/*
 * Describes the on/off text control to the designer. It supplies a display name, the control type
 * and the default rectangle manipulator, and creates fresh instances on request. On every read it
 * builds its property-grid entries from a new OnOffTextControlPropProxy.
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
    public class OnOffTextControlDescriptor : IVisualControlDescriptor
    {
        public static Plugin Plugin { get; set; }

        public string Name
        {
            get { return "数字量状态(html支持)"; }

        }

        public string PluginId
        {
            // This reads the static Plugin, so Plugin must be assigned before PluginId is read or
            // the call throws.
            get { return Plugin.PluginId; }
        }

        public Type Type
        {
            get { return typeof(OnOffTextControl); }
        }

        public ManipulatorKind ManipulatorKind
        {
            get { return ManipulatorKind.DefaultRectangle; }
        }


        public UIElement CreateControl()
        {
            return new OnOffTextControl();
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
                return new OnOffTextControlPropProxy().PropertyInfos;

            }
            }
    }
}
