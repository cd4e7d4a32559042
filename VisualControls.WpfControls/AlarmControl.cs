/*
 * A ListView whose item containers take their foreground colour from a converter, through a style
 * set in the constructor.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace VisualControls.WpfControls
{
    /// <summary>
    /// 报警显示: 项为宿主给出的 AlarmData, 前景色由 ListViewItemColorConvert 按报警状态给出
    /// </summary>
    public class AlarmControl : ListView
    {
        public AlarmControl()
        {
            Binding foreground = new Binding();
            // With Self and no path, the binding source is the ListViewItem container itself, so
            // the converter receives the container rather than the AlarmData.
            foreground.RelativeSource = RelativeSource.Self;
            foreground.Converter = new ListViewItemColorConvert();
            ItemContainerStyle = new System.Windows.Style(typeof(ListViewItem));
            ItemContainerStyle.Setters.Add(new System.Windows.Setter(ForegroundProperty, foreground));
        }
    }
}
