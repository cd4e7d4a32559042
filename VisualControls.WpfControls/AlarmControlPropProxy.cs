/*
 * Collects property-grid entries for an alarm control: RegisterProperty puts the names, editor
 * type, description and group into a PropertyInfo and appends it to infoList. PropertyInfos
 * returns those entries in the order they were registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorleRel.Common;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;

namespace VisualControls.WpfControls
{
    public class AlarmControlPropProxy
    {
        List<PropertyInfo> infoList = new List<PropertyInfo>();
        public AlarmControlPropProxy()
        {
        }
        void RegisterProperty(Type objectType, string sourceProperty,
    string targetProperty, Type editor, string description, List<PropertyDescriptor> result, string group)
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
            // ToArray builds a new array on each read, so a caller that replaces slots in it
            // leaves infoList untouched.
            get { return infoList.ToArray(); }
        }
    }
}
