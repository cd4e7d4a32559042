/*
 * Shows a named channel's numeric value as a WPF progress bar and can export itself as HTML. When
 * loaded, it looks the channel up by ChannelName, puts the channel's id in the tooltip, copies the
 * current value and subscribes to ValueChanged. Each change is marshalled to the UI thread before
 * Value is set. Unloaded, ClearBinding and the finalizer all drop the subscription and clear ch.
 * GetHtml emits an outer styled div with an inner fill div, plus a progressbarObj constructor call
 * for the page script.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorleRel.Interfaces;
using NorleRel.Common;

namespace VisualControls.WpfControls
{
    public class ProgressBarExControl : ProgressBar, ISingleChannelControl
    {
        private delegate void OnSetValue();
        private IChannel ch;

        public static readonly DependencyProperty ChannelNameProperty;
        static ProgressBarExControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
               typeof(ProgressBarExControl),
               new FrameworkPropertyMetadata(typeof(ProgressBarExControl)));

            //custom dependencyproperty
            ChannelNameProperty = DependencyProperty.Register("ChannelName",
                typeof(string),
                typeof(ProgressBarExControl),
                new UIPropertyMetadata("system.second", new PropertyChangedCallback(OnChannelNameChanged)));
        }

        public ProgressBarExControl()
        {
            // With the ProgressBar default range of 0 to 100, the bar shows half full until a
            // channel value arrives.
            this.Value = 50;
            this.Loaded += new RoutedEventHandler(Control_Loaded);
            this.BorderThickness = new Thickness(1, 1, 1, 1);
            this.BorderBrush = new SolidColorBrush(Colors.Black);

            // Detaching on unload stops channel events from reaching a control that has left the
            // tree. A later Loaded event subscribes again.
            this.Unloaded += (sender, e) =>
            {
                if (ch != null)
                {
                    ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                    ch = null;
                }
            };
        }
        public bool CanConvertHtml
        {
            get { return true; }
        }
        public void GetHtml(HtmlTag tag)
        {
            string tagid = tag.tagid;
            // This assumes the control sits on a Canvas with Left and Top set and has an explicit
            // Width and Height. All four values are truncated to whole pixels.
            int x = (int)Canvas.GetLeft(this);
            int y = (int)Canvas.GetTop(this);
            int w = (int)Width;
            int h = (int)Height;
            string style = "";
            // Only solid brushes are exported, and alpha is dropped. For example, a red background
            // gives "background-color:rgb(255,0,0);".
            if (Background != null && Background is SolidColorBrush)
            {
                Color c = (Background as SolidColorBrush).Color;
                style = string.Format("background-color:rgb({0},{1},{2});", c.R, c.G, c.B);
            }
            string forestyle = "";
            if (Foreground != null && Foreground is SolidColorBrush)
            {
                Color c = (Foreground as SolidColorBrush).Color;
                forestyle = string.Format("background-color:rgb({0},{1},{2});", c.R, c.G, c.B);
            }
            // Only the left thickness is used, and it applies to all four sides. The constructor's
            // 1px black border gives "border:1px solid rgb(0,0,0);".
            if (BorderThickness.Left > 0 && BorderBrush is SolidColorBrush)
            {
                Color c = (BorderBrush as SolidColorBrush).Color;
                string borderstyle = string.Format("border:{0}px solid rgb({1},{2},{3});", (int)BorderThickness.Left, c.R, c.G, c.B);
                if (style == "")
                {
                    style = borderstyle;
                }
                else
                {
                    style = style + borderstyle;
                }
            }
            if (tag.clickscript != "")
            {
                if (style == "")
                {
                    style = "cursor:pointer;";
                }
                else
                {
                    style = style + "cursor:pointer;";
                }
            }
            string scriptclick = "";
            if (tag.clickscript != "")
            {
                // The click handler calls a page function named after the tag id with a _js
                // suffix, so tag t1 calls t1_js().
                scriptclick = "onclick=\"javascript:" + tagid + "_js();\"";
            }
            if (ToolTip != null)
            {
                if (scriptclick != "")
                {
                    scriptclick = scriptclick + " title=\"" + ToolTip.ToString() + "\"";
                }
                else
                {
                    scriptclick = " title=\"" + ToolTip.ToString() + "\"";
                }
            }
            bool hor = Orientation == System.Windows.Controls.Orientation.Horizontal;
            string html = "";
            // The outer div gets the id tagid_border and the inner fill div gets tagid. A
            // horizontal bar's fill starts at full height and zero width, and a vertical bar's
            // fill starts at full width and zero height.
            if (hor)
            {
                html = string.Format("<div id=\"{9}\" style=\"position:absolute;left:{0}px;top:{1}px;width:{2}px;height:{3}px;{4}\" {5}><div id=\"{6}\" style=\"position:absolute;height:{7}px;width:0px;{8}\"></div></div>"
                    , x, y, w, h, style, scriptclick, tagid, h, forestyle, tagid + "_border");
            }
            else
            {
                html = string.Format("<div id=\"{9}\" style=\"position:absolute;left:{0}px;top:{1}px;width:{2}px;height:{3}px;{4}\" {5}><div id=\"{6}\" style=\"position:absolute;width:{7}px;height:0px;{8}\"></div></div>"
                    , x, y, w, h, style, scriptclick, tagid, w, forestyle, tagid + "_border");
            }
            tag.taghtml = html;
            string phor = "false";
            if (hor)
            {
                phor = "true";
            }
            // For tag t1, horizontal, with a range of 0 to 100 and a size of 100 by 20, this
            // yields new progressbarObj("t1_border", "t1", true, 100, 0,100,20). Maximum comes
            // before Minimum.
            tag.tagscript = string.Format("new progressbarObj(\"{0}\", \"{1}\", {2}, {3}, {4},{5},{6})",
                tagid+"_border", tagid, phor, Maximum, Minimum, w, h);
        }
        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding happens only when a name is set, Env.Instance exists and the mode is ordered
            // after WinForm_Design.
            if (!string.IsNullOrEmpty(ChannelName))
            {
                if (Env.Instance != null)
                {
                    if (Env.Current.Mode > EnvMode.WinForm_Design)
                    {
                        ch = Env.Current.GetChannel(ChannelName);
                        if (ch != null)
                        {
                            this.ToolTip = string.Format("{0}({1})", ch.FullId, ch.Description);
                            // The current value is shown before subscribing, so the bar is correct
                            // even if no change event follows.
                            SetValue();
                            ch.ValueChanged += new EventHandler(Channel_ValueChanged);
                        }
                    }
                }
            }
        }
        void Channel_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Invoke blocks the raising thread until SetValue has run on the UI thread. Any
                // exception thrown here is swallowed.
                this.Dispatcher.Invoke(new OnSetValue(SetValue));
            }
            catch { }
        }
        void SetValue()
        {
            if (ch != null)
            {
                try
                {
                    // Convert.ChangeType turns an int 42 or the string "42" into 42.0. A value
                    // that cannot be converted leaves Value as it was, and RangeBase coerces
                    // out-of-range values into Minimum..Maximum.
                    Value = (double)Convert.ChangeType(ch.Value, typeof(double));
                }
                catch (Exception)
                {
                }
            }
        }

        ~ProgressBarExControl()
        {
            if (ch != null)
            {
                ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                ch = null;
            }
        }

        public string ChannelName
        {
            get
            {
                return (string)GetValue(ChannelNameProperty);
            }
            set
            {
                SetValue(ChannelNameProperty, value);
            }
        }
        private static void OnChannelNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarExControl ctrl = o as ProgressBarExControl;
            if (ctrl != null)
            {
                ctrl.OnChannelNameChanged((string)e.OldValue, (string)e.NewValue);
            }
        }
        private static void OnBackgroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            //背景可以设置
            ProgressBarExControl ctrl = o as ProgressBarExControl;
            if (ctrl != null)
            {
                ctrl.Background = (Brush)e.NewValue;
            }
        }
        protected virtual void OnChannelNameChanged(string oldValue,
            string newValue)
        {
        }
        public override string ToString()
        {
            return "模拟量棒图";
        }

        /// <summary>
        /// Lets the host detach the channel explicitly. The next Loaded event binds again if
        /// ChannelName is set.
        /// </summary>
        public void ClearBinding()
        {
            if (ch != null)
            {
                ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                ch = null;
            }
        }
    }
}
