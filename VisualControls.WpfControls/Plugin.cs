/*
 * Entry object of the WPF control plugin: it creates four control descriptors and a property
 * command and exposes them along with the plugin id.
 */
using System.Windows;
using NorleRel.Interfaces;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace VisualControls.WpfControls
{
    /// <summary>
    /// WPF 扩展控件插件, 由宿主创建
    /// </summary>
    public class Plugin
    {
        IVisualControlDescriptor[] controls;
        PropertyCommand propertyCommand;

        public Plugin()
        {
            // The static Plugin fields are set before the descriptors are built; creating another
            // Plugin points them all at the new instance.
            TagDataControlDescriptor.Plugin = this;
            OnOffTextControlDescriptor.Plugin = this;
            ProgressBarExControlDescriptor.Plugin = this;
            AlarmControlDescriptor.Plugin = this;
            controls = new IVisualControlDescriptor[]
            {
                new TagDataControlDescriptor(),
                new OnOffTextControlDescriptor(),
                new ProgressBarExControlDescriptor(),
                new AlarmControlDescriptor(),
            };
            // The command keeps a reference to this plugin.
            propertyCommand = new PropertyCommand(this);
        }

        public string PluginId
        {
            get { return StringConstants.PluginId; }
        }

        /// <summary>
        /// 插件的控件
        /// </summary>
        public IVisualControlDescriptor[] Controls
        {
            // Returns the same array each time, so a caller's changes show up in later reads.
            get { return controls; }
        }

        /// <summary>
        /// 属性菜单
        /// </summary>
        public BaseCommand PropertyCommand
        {
            get { return propertyCommand; }
        }
    }
}
