/*
 * Builds the property-grid metadata for ProgressBarExControl. Only the channel name is exposed, so
 * PropertyInfos always returns a single-entry array, produced by RegisterProperty packing its
 * arguments into a PropertyInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;
using NorleRel.Common;

namespace VisualControls.WpfControls
{
    public class ProgressBarExControlPropProxy
    {

        List<PropertyInfo> infoList = new List<PropertyInfo>();
        public ProgressBarExControlPropProxy()
        {
            // Env.Current must be set before this proxy is constructed, because the channel editor
            // type is read from it here.
            RegisterProperty(typeof(ProgressBarExControl), "ChannelName", "标签名称",
                Env.Current.ChannelSelectEditorType, "标签名称", "控件");
        }
        void RegisterProperty(Type objectType, string sourceProperty,
    string targetProperty, Type editor, string description, string group)
        {
            PropertyInfo info = new PropertyInfo();
            info.SourceProperty = sourceProperty;
            info.TargetProperty = targetProperty;
            info.Editor = editor;
            info.Group = group;
            info.Description = description;
            infoList.Add(info);
        }

        public PropertyInfo[] PropertyInfos
        {
            get { return infoList.ToArray(); }
        }
    }
}
