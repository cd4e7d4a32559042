/*
 * Builds the property-grid entries for TagDataControl. The constructor registers five properties
 * in a fixed order: channel, alignment, number format, unit display and content. RegisterProperty
 * converts each call into a PropertyInfo in infoList, and PropertyInfos returns a new array in
 * registration order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;
using NorleRel.Common;

namespace VisualControls.WpfControls
{
    public class TagDataControlPropProxy
    {

        List<PropertyInfo> infoList = new List<PropertyInfo>();
        /// <summary>
        /// Env.Current is read for the channel editor type, so it must be set before this runs.
        /// Each descriptor read repeats that lookup.
        /// </summary>
        public TagDataControlPropProxy()
        {
            //绑定标签，对齐方式，格式化
            RegisterProperty(typeof(TagDataControl), "ChannelName", "标签名称",
                Env.Current.ChannelSelectEditorType, "标签名称", "控件");
            RegisterProperty(typeof(TagDataControl), "TextAlignment", "对齐方式",
                typeof(System.Windows.TextAlignment), "文字对齐方式", "控件");
            RegisterProperty(typeof(TagDataControl), "ContentStringFormat", "数字格式",
                typeof(string), "数字格式", "控件");
            // DisplayUnit takes typeof(bool) as its editor, while the format and content entries
            // take typeof(string). All five entries share one group string.
            RegisterProperty(typeof(TagDataControl), "DisplayUnit", "显示单位",
                typeof(bool), "显示单位", "控件");
            RegisterProperty(typeof(TagDataControl), "Content", "内容",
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
