/*
 * Builds the property-grid entries for OnOffTextControl. The constructor registers each editable
 * property in a fixed order, and RegisterProperty turns its arguments into a PropertyInfo appended
 * to infoList. PropertyInfos returns the entries as a new array in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;
using NorleRel.Common;

namespace VisualControls.WpfControls
{
    public class OnOffTextControlPropProxy
    {
        List<PropertyInfo> infoList = new List<PropertyInfo>();
        /// <summary>
        /// The channel and brush editor types are read from Env.Current, so Env.Current must be set
        /// before construction. The descriptor builds a new proxy on every PropertyInfos read, so
        /// these lookups repeat each time.
        /// </summary>
        public OnOffTextControlPropProxy()
        {
            //绑定标签，对齐方式，格式化
            RegisterProperty(typeof(OnOffTextControl), "ChannelName", "标签名称",
                Env.Current.ChannelSelectEditorType, "标签名称", "控件");
            // Source names are plain strings, so the compiler does not check them against the
            // control's members. A property that is renamed on the control needs its string
            // changed here as well.
            RegisterProperty(typeof(OnOffTextControl), "TextAlignment", "对齐方式",
                typeof(System.Windows.TextAlignment), "对齐方式", "控件");
            RegisterProperty(typeof(OnOffTextControl), "OnText", "ON文字",
                typeof(string), "ON文字", "控件");
            RegisterProperty(typeof(OnOffTextControl), "OffText", "OFF文字",
                typeof(string), "OFF文字", "控件");
            RegisterProperty(typeof(OnOffTextControl), "OnBackground", "ON背景",
                Env.Current.BrushEditorType, "ON背景", "控件");
            RegisterProperty(typeof(OnOffTextControl), "OffBackground", "OFF背景",
                Env.Current.BrushEditorType, "OFF背景", "控件");
            RegisterProperty(typeof(OnOffTextControl), "OnForeground", "ON前景",
                Env.Current.BrushEditorType, "ON前景", "控件");
            RegisterProperty(typeof(OnOffTextControl), "OffForeground", "OFF前景",
                Env.Current.BrushEditorType, "OFF前景颜色", "控件");
            RegisterProperty(typeof(OnOffTextControl), "Content", "内容",
                typeof(string), "Content", "控件");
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
