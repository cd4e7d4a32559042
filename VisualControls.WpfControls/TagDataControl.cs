/*
 * Shows a channel's value as formatted text. When the control loads in a running environment, it
 * looks up the channel named by ChannelName, subscribes to ValueChanged and runs SetText on the UI
 * thread. SetText formats the value through ContentStringFormat and can append the channel unit. A
 * bad or not-transferred status, or an unknown name, turns the background red, and the background
 * saved at load returns when the status recovers. GetHtml exports the current look as an
 * absolutely positioned div, plus an analogObj script call carrying the decimals and unit read out
 * of ContentStringFormat.
 */
using NorleRel.Common;
using NorleRel.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;


namespace VisualControls.WpfControls
{
    public class TagDataControl : ContentControl, ISingleChannelControl
    {
        /// <summary>
        /// Background saved at load, put back by SetText when the status becomes good again.
        /// </summary>
        Brush _background;
        /// <summary>
        /// Marker brush for a bad status, compared by reference rather than by colour.
        /// </summary>
        Brush _badbackground = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Channel bound at load. It is null before the first load and after unload or
        /// ClearBinding.
        /// </summary>
        IChannel ch;


        /// <summary>
        /// 通道名称
        /// </summary>
        public static readonly DependencyProperty ChannelNameProperty =
            DependencyProperty.Register("ChannelName", typeof(string),
            typeof(TagDataControl), new UIPropertyMetadata("system.second",
            OnChannelNameChanged));

        /// <summary>
        /// 标题文本对齐方式
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TagDataControl));

        /// <summary>
        /// When true, SetText appends the channel unit to the text; it is off by default.
        /// </summary>
        public static readonly DependencyProperty DisplayUnitProperty =
               DependencyProperty.Register("DisplayUnit", typeof(bool), typeof(TagDataControl), new PropertyMetadata(false));

        static TagDataControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TagDataControl),
                    new FrameworkPropertyMetadata(typeof(TagDataControl)));
        }


        /// <summary>
        /// 初始化一个监控标签对象。
        /// </summary>
        public TagDataControl()
        {
            // {0} is the neutral format. SetText formats through it, and GetHtml treats it as no
            // decimals and no unit.
            base.ContentStringFormat = "{0}";
            // Placeholder text until SetText shows the first value.
            base.Content = "0";
            this.BorderThickness = new Thickness(1, 1, 1, 1);
            this.Loaded += new RoutedEventHandler(Control_Loaded);
            this.Unloaded += delegate(object sender, RoutedEventArgs e)
                {
                    if (ch != null)
                    {
                        ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                        ch = null;
                    }
                };

        }

        public Boolean CanConvertHtml
        {
            get
            {
                return true;
            }

        }

        public void GetHtml(HtmlTag tag)
        {

            String fontfamily = this.FontFamily.ToString();
            String fontstyle = "normal";
            if (this.FontStyle != System.Windows.FontStyles.Normal)
            {
                fontstyle = "italic";
            }
            String fontweight = "normal";
            if (this.FontWeight != System.Windows.FontWeights.Normal)
            {
                fontweight = "bold";
            }

            String tagid = tag.tagid;
            int left = (int)Canvas.GetLeft(this);
            int top = (int)Canvas.GetTop(this);
            int width = (int)this.Width;
            int height = (int)this.Height;
            int fontsize = (int)this.FontSize;

            String style = "";

            if ((this.Background != null) && this.Background is SolidColorBrush)
            {
                var rgb = (this.Background as SolidColorBrush).Color;
                style = "background-color:rgb(" + rgb.R + "," + rgb.G + "," + rgb.B + ");";
            }
            if ((this.Foreground != null) && (this.Foreground is SolidColorBrush))
            {
                if (style == "")
                {
                    var rgb = (this.Foreground as SolidColorBrush).Color;
                    style = "color:rgb(" + rgb.R + "," + rgb.G + "," + rgb.B + ");";
                }
                else
                {
                    var rgb = (this.Foreground as SolidColorBrush).Color;
                    style += "color:rgb(" + rgb.R + "," + rgb.G + "," + rgb.B + ");";
                }
            }

            if (TextAlignment != System.Windows.TextAlignment.Left)
            {
                String content = "";
                if (TextAlignment == System.Windows.TextAlignment.Center)
                {
                    content = "text-align:center;";

                }
                else if (TextAlignment == System.Windows.TextAlignment.Right)
                {
                    content = "text-align:right;";
                }
                else if (TextAlignment == System.Windows.TextAlignment.Justify)
                {
                    content = "text-align:justify;";
                }

                if (style == "")
                {
                    style = content;
                }
                else
                {
                    style += content;
                }
            }
            if ((this.BorderThickness.Left > 0) && (this.BorderBrush is SolidColorBrush))
            {
                var rgb = (this.BorderBrush as SolidColorBrush).Color;
                String content = "border:" + this.BorderThickness.Left + "px solid rgb(" + rgb.R + "," + rgb.G + "," + rgb.B + ");";
                if (style == "")
                {
                    style = content;
                }
                else
                {
                    style += content;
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
                    style += "cursor:pointer;";
                }
            }

            String onclick = "";
            if (tag.clickscript != "")
            {
                onclick = "onclick=\"javascript:" + tagid + "_js();\"";
            }

            if (this.ToolTip != null)
            {
                if (onclick != "")
                {
                    onclick += " title=\"" + System.Net.WebUtility.HtmlEncode(this.ToolTip.ToString()) + "\"";
                }
                else
                {
                    onclick = " title=\"" + System.Net.WebUtility.HtmlEncode(this.ToolTip.ToString()) + "\"";
                }
            }

            String tagcontent = String.Format("<div id=\"{0}\" style=\"position:absolute;line-height:{3}px;left:{1}px;width:{2}px;height:{3}px;top:{4}px;font-family:'{5}','Serif';font-style:{6};font-size:{7}px;font-weight:{8};{10}\" {11}>{9}</div>",
                    tagid, left + 1, width, height, top + 2, fontfamily, fontstyle, fontsize, fontweight, System.Net.WebUtility.HtmlEncode(Content.ToString()), style, onclick);

            tag.taghtml = tagcontent;
            // Decimals and unit are parsed out of ContentStringFormat. For example, {0:F2} kg
            // finds :F at index 2, takes 2 as the decimals, and takes " kg" after the last brace
            // as the unit, leading space included.
            String decimals = "0";
            String unit = "";
            if ((ContentStringFormat != "{0}") && (ContentStringFormat != ""))
            {
                int pos = ContentStringFormat.IndexOf(":F");
                if (pos > 0)
                {
                    // Only one digit is taken, so F12 yields 1. A format without :F, such as
                    // {0:N2}, keeps 0.
                    decimals = ContentStringFormat.Substring(pos + 2, 1);
                }
                // Text after the last closing brace counts as the unit, so a format ending in }
                // leaves it empty. With no brace at all, the whole format string becomes the unit.
                pos = ContentStringFormat.LastIndexOf('}');
                if (pos != ContentStringFormat.Length - 1)
                {
                    unit = ContentStringFormat.Substring(pos + 1);
                }
            }
            // decimals goes into the script unquoted as a number; the unit goes in as an escaped
            // string.
            tag.tagscript =  String.Format("new analogObj('{0}',{1},'{2}')", tagid, decimals, JsStringEncode(unit));

        }

        private static string JsStringEncode(string s)
        {
            if (s == null) return "";
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '\\') sb.Append("\\\\");
                else if (c == '\'') sb.Append("\\'");
                else if (c == '"') sb.Append("\\\"");
                else if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ChannelName))
            {
                if ((Env.Instance != null) && (Env.Current.Mode > EnvMode.Stop))
                {
                    // Captured before any red is applied, so SetText can restore the configured
                    // background; a control loaded again while red keeps the one captured before.
                    if (this.Background != _badbackground)
                        _background = this.Background;
                    ch = Env.Current.GetChannel(ChannelName);

                    if (ch != null)
                    {
                        // The tooltip and the first SetText run before subscribing, so the current
                        // value shows without waiting for a change.
                        this.ToolTip = string.Format("{0}({1})", ch.FullId, ch.Description);
                        SetText();
                        ch.ValueChanged += new EventHandler(Channel_ValueChanged);
                    }
                    else
                    {
                        if (Env.Current.Mode > EnvMode.Stop)
                        {
                            this.Background = _badbackground;
                        }
                        
                        // The channel name stands in for the value, so the failed binding is
                        // visible.
                        this.Content = ChannelName;
                    }
                }
            }
        }

        #region IChannelControl 接口

        void Channel_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Runs SetText on the control's own thread and waits for it. Any failure of the
                // dispatch is swallowed.
                this.Dispatcher.Invoke(new OnSetText(SetText));
            }
            catch
            {
                return;
            }
        }

        delegate void OnSetText();
        /// <summary>
        /// Sets the status colour first, then the text. With a format, string.Format applies it and
        /// DisplayUnit appends the unit directly, so {0:F1} with 3.14159 and unit m shows 3.1m.
        /// With an empty format, the value's ToString and the unit are joined by a space, giving
        /// 3.14159 m.
        /// </summary>
        void SetText()
        {
            try
            {
                // With no channel bound, reading ch throws and the outer catch leaves the display
                // as it was.
                if (ch.StatusFlags == ChannelStatusFlags.NotTransfer || (ch.StatusFlags == ChannelStatusFlags.Bad))
                {
                    this.Background = _badbackground;
                }
                else
                {
                    if (this.Background == _badbackground)
                    {
                        this.Background = _background;
                    }
                    
                }

                // A format the value cannot satisfy throws FormatException. The inner catch then
                // keeps the previous text while the status colour has already been updated.
                if (!string.IsNullOrEmpty(ContentStringFormat))
                {
                    try
                    {
                        if (DisplayUnit)
                        {
                            this.Content = string.Format(ContentStringFormat, ch.Value) + ch.Unit;
                        }
                        else
                        {
                            this.Content = string.Format(ContentStringFormat, ch.Value);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    if (DisplayUnit)
                    {
                        this.Content = ch.Value.ToString() + " " + ch.Unit;
                    }
                    else
                    {
                        this.Content = ch.Value.ToString();
                    }
                }
            }
            catch
            {
                return;
            }
        }

        ~TagDataControl()
        {
            if (ch != null)
            {
                ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                ch = null;
            }
        }
        #endregion


        #region 属性

        /// <summary>
        /// 通道名称, 在和FScada Hmi系统集成使用时设定.
        /// </summary>
        public string ChannelName
        {
            get { return (string)GetValue(ChannelNameProperty); }
            set { SetValue(ChannelNameProperty, value); }
        }
        /// <summary>
        /// Static callback from the ChannelName metadata. It forwards to the virtual overload,
        /// which is empty here, so a new ChannelName takes effect only at the next load.
        /// </summary>
        private static void OnChannelNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TagDataControl ctrl = o as TagDataControl;
            if (ctrl != null)
            {
                ctrl.OnChannelNameChanged((string)e.OldValue, (string)e.NewValue);
            }
        }
        protected virtual void OnChannelNameChanged(string oldValue, string newValue)
        {
        }


        /// <summary>
        /// 文本显示是否上左、上中、上右, 默认上左。
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// 文本显示是否带单位。
        /// </summary>
        public bool DisplayUnit
        {
            get { return (bool)GetValue(DisplayUnitProperty); }
            set { SetValue(DisplayUnitProperty, value); }
        }

        #endregion


        #region IChannelControl 成员

        /// <summary>
        /// Returns a fixed display name for the control type, not the current value.
        /// </summary>
        public override string ToString()
        {
            return "标签值显示";
        }

        /// <summary>
        /// Detaches from the channel on request; SetText has nothing to read until a later Loaded
        /// binds again.
        /// </summary>
        public void ClearBinding()
        {
            if (ch != null)
            {
                ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                ch = null;
            }
        }
        #endregion

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ch != null)
            {
                ch.ValueChanged -= new EventHandler(Channel_ValueChanged);
                ch = null;
            }
        }
    }
}
