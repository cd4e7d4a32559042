// 替代品: WPF 图形设计器 / HMI 宿主程序提供给控件插件的接口, 这里只有插件用到的声明。
using System;
using System.Drawing;
using System.Windows;
using NorleRel.Designer.SchemaEditor.PropertiesUtils;

namespace NorleRel.Interfaces
{
    /// <summary>
    /// 控件描述: 宿主据此列出并创建插件的控件
    /// </summary>
    public interface IVisualControlDescriptor
    {
        string Name { get; }

        string PluginId { get; }

        Type Type { get; }

        ManipulatorKind ManipulatorKind { get; }

        UIElement CreateControl();

        object Tag { get; set; }

        PropertyInfo[] PropertyInfos { get; }
    }

    /// <summary>
    /// 设计器中控件的操作方式
    /// </summary>
    public enum ManipulatorKind
    {
        DefaultRectangle,
    }

    /// <summary>
    /// 绑定一个测点的控件
    /// </summary>
    public interface ISingleChannelControl
    {
        bool CanConvertHtml { get; }

        void GetHtml(HtmlTag tag);

        void ClearBinding();
    }

    /// <summary>
    /// 控件导出的 HTML
    /// </summary>
    public class HtmlTag
    {
        public string tagid;

        public string clickscript;

        public string taghtml;

        public string tagscript;
    }

    /// <summary>
    /// 插件命令(菜单)
    /// </summary>
    public abstract class BaseCommand
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract Bitmap Icon { get; }

        public bool CanExecute { get; set; }

        public abstract void Execute();
    }

    /// <summary>
    /// 报警状态
    /// </summary>
    public enum ALARM_STATE
    {
        NONE,
        HH_ALARM,
        HH_SHIELD,
        HH_HANDLED,
        HH_NORMAL,
        H_ALARM,
        H_SHIELD,
        H_HANDLED,
        H_NORMAL,
    }

    /// <summary>
    /// 报警数据
    /// </summary>
    public class AlarmData
    {
        public ALARM_STATE AlarmState { get; set; }
    }
}

namespace NorleRel.Designer.SchemaEditor.PropertiesUtils
{
    /// <summary>
    /// 设计器属性表中的一个属性
    /// </summary>
    public class PropertyInfo
    {
        public string SourceProperty { get; set; }

        public string TargetProperty { get; set; }

        public Type Editor { get; set; }

        public string Group { get; set; }

        public string Description { get; set; }
    }
}
