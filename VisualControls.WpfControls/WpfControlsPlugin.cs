/*
 * Contains a value converter that colours alarm list rows by alarm state, and a property menu
 * command that lists the plugin's control names in a message box.
 */
using NorleRel.Common;
using NorleRel.Interfaces;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VisualControls.WpfControls
{
    public sealed class ListViewItemColorConvert : IValueConverter
    {
        /// <summary>
        /// Expects the ListViewItem container itself as the bound value. It finds the owning
        /// ListView and the AlarmData item behind the container, then maps the state. HH and H
        /// alarm or shield states give red, handled or normal states give green, and NONE or any
        /// other state gives black.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
               System.Globalization.CultureInfo culture)
        {
            ListViewItem lvi = (ListViewItem)value;
            ListView lv = ItemsControl.ItemsControlFromItemContainer(lvi) as ListView;
            AlarmData ad = (AlarmData)lv.ItemContainerGenerator.ItemFromContainer(lvi);

            switch (ad.AlarmState)
            {
                case ALARM_STATE.HH_ALARM:
                case ALARM_STATE.HH_SHIELD:
                case ALARM_STATE.H_ALARM:
                case ALARM_STATE.H_SHIELD:
                    return System.Windows.Media.Brushes.Red;

                case ALARM_STATE.HH_HANDLED:
                case ALARM_STATE.HH_NORMAL:
                case ALARM_STATE.H_HANDLED:
                case ALARM_STATE.H_NORMAL:
                    return System.Windows.Media.Brushes.Green;

                case ALARM_STATE.NONE:
                    return System.Windows.Media.Brushes.Black;

                default:
                    return System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// One-way only: converting back always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                  System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }


    /// <summary>
    /// 属性菜单。
    /// </summary>
    class PropertyCommand : BaseCommand
    {
        Plugin plugin;

        /// <summary>
        /// CanExecute is set true once here, so the command stays enabled.
        /// </summary>
        public PropertyCommand(Plugin plugin)
        {
            this.plugin = plugin;
            this.CanExecute = true;
        }


        public override string Name
        {
            get { return StringConstants.PropertyCommandName; }
        }

        public override string Description
        {
            get { return StringConstants.PropertyCommandName; }
        }

        public override Bitmap Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Builds the text from the plugin's control descriptors, one name per line after a fixed
        /// heading. It then shows the text in a Windows Forms message box.
        /// </summary>
        public override void Execute()
        {
            string text = "NorleRel WPF扩展控件库.\n\n有效控件:\n";
            foreach (IVisualControlDescriptor d in plugin.Controls)
            {
                text += d.Name;
                text += "\n";
            }

            System.Windows.Forms.MessageBox.Show(text, "NorleRel WPF扩展控件库");
        }
    }

}
