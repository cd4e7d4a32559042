/*
 * Shows a channel's boolean value as on/off text. When the control loads in a running environment,
 * it looks up the channel named by ChannelName, subscribes to its ValueChanged event and runs
 * OnUpdate on the UI thread, which picks the text and brushes for the current value. A bad or
 * not-transferred status, or a name that finds no channel, turns the background red. The
 * background saved at load time comes back once the status recovers. GetHtml turns the control's
 * current layout and colours into an absolutely positioned div and a digitalObj script call that
 * carries the on/off texts and colours for a browser page.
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
    public class OnOffTextControl : ContentControl, ISingleChannelControl
    {
        /// <summary>
        /// Background in place when the control was loaded, written back by OnUpdate when the
        /// channel leaves a bad status. It stays null if the control never loaded in a running
        /// environment.
        /// </summary>
        Brush _background;
        /// <summary>
        /// One red brush instance per control. Control_Loaded and OnUpdate compare Background
        /// against this reference, not against the colour, so some other red brush set from outside
        /// does not count as the bad marker.
        /// </summary>
        Brush _badbackground = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Channel found by ChannelName at load time. It is null before that and again after unload
        /// or ClearBinding, and OnUpdate checks for that before reading it.
        /// </summary>
        IChannel ch;


        /// <summary>
        /// 通道名称
        /// </summary>
        public static readonly DependencyProperty ChannelNameProperty =
            DependencyProperty.Register("ChannelName", typeof(string),
            typeof(OnOffTextControl), new UIPropertyMetadata("system.blink",
            OnChannelNameChanged));

        /// <summary>
        /// 标题文本对齐方式
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(OnOffTextControl));

        /// <summary>
        /// Applied as Background when the value converts to true, unless the red bad marker is
        /// showing. It has no default; when it is unset or not a solid brush, GetHtml writes a
        /// transparent background for the on state.
        /// </summary>
        public static readonly DependencyProperty OnBackgroundProperty =
               DependencyProperty.Register("OnBackground", typeof(Brush), typeof(OnOffTextControl));

        /// <summary>
        /// Counterpart of OnBackground for a false value, with the same transparent fallback in
        /// GetHtml.
        /// </summary>
        public static readonly DependencyProperty OffBackgroundProperty =
               DependencyProperty.Register("OffBackground", typeof(Brush), typeof(OnOffTextControl));

        /// <summary>
        /// Foreground for a true value, red unless set. The default brush is a single instance held
        /// in the property metadata and shared by every control of this type.
        /// </summary>
        public static readonly DependencyProperty OnForegroundProperty =
               DependencyProperty.Register("OnForeground", typeof(Brush), typeof(OnOffTextControl), new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        /// <summary>
        /// Foreground for a false value, black unless set.
        /// </summary>
        public static readonly DependencyProperty OffForegroundProperty =
               DependencyProperty.Register("OffForeground", typeof(Brush), typeof(OnOffTextControl), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Content shown for a true value; it is also passed to digitalObj as its first text.
        /// </summary>
        public static readonly DependencyProperty OnTextProperty =
               DependencyProperty.Register("OnText", typeof(String), typeof(OnOffTextControl), new PropertyMetadata("ON"));

        public static readonly DependencyProperty OffTextProperty =
               DependencyProperty.Register("OffText", typeof(String), typeof(OnOffTextControl), new PropertyMetadata("OFF"));

        /// <summary>
        /// Points the default style key at this type, so a theme style keyed on OnOffTextControl
        /// supplies the template.
        /// </summary>
        static OnOffTextControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(OnOffTextControl),
                    new FrameworkPropertyMetadata(typeof(OnOffTextControl)));
        }


        /// <summary>
        /// 初始化一个监控标签对象。
        /// </summary>
        public OnOffTextControl()
        {
            // Placeholder text until OnUpdate replaces it. It matches the OffText default but does
            // not follow a changed OffText.
            base.Content = "OFF";
            // One-pixel border on each side. GetHtml reads only the left thickness when it writes
            // the CSS border.
            this.BorderThickness = new Thickness(1, 1, 1, 1);
            this.Loaded += new RoutedEventHandler(Control_Loaded);
            // Unloading detaches from the channel. A later Loaded looks the channel up again and
            // subscribes anew, so a control moved between pages is not subscribed twice.
            this.Unloaded += delegate(object sender, RoutedEventArgs e)
                {
                    if (ch != null)
                    {
                        // A new delegate for the same method and instance compares equal, so this
                        // removes the handler added in Control_Loaded.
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

        /// <summary>
        /// Fills tag.taghtml and tag.tagscript from the control's current state. Position comes
        /// from the attached Canvas.Left and Canvas.Top values. The casts cut sizes to whole
        /// pixels, so a Width of 80.7 becomes 80.
        /// </summary>
        public void GetHtml(HtmlTag tag)
        {

            String fontfamily = this.FontFamily.ToString();
            String fontstyle = "normal";
            // Any style other than Normal, oblique included, is written as italic.
            if (this.FontStyle != System.Windows.FontStyles.Normal)
            {
                fontstyle = "italic";
            }
            String fontweight = "normal";
            // Any weight other than Normal, light weights included, is written as bold.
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

            // Only a solid brush can be written as rgb(); gradient or image brushes add no
            // background rule. Alpha is dropped, so a half-transparent brush exports as opaque.
            if ((this.Background != null) && this.Background is SolidColorBrush)
            {
                var rgb = (this.Background as SolidColorBrush).Color;
                style = "background-color:rgb(" + rgb.R + "," + rgb.G + "," + rgb.B + ");";
            }
            // Each CSS rule ends in a semicolon, so the next one can be appended directly; a black
            // foreground adds color:rgb(0,0,0);.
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

            // Left is the CSS default and adds nothing. Center, Right and Justify each add their
            // own text-align rule.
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
            // The border width comes from the left thickness alone and is written in px. For
            // example, a thickness of 1 with a brush of 128,128,128 gives border:1px solid
            // rgb(128,128,128);.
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

            // The pointer cursor marks the div as clickable only when a click script is present.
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
                // The handler calls a function named after the tag id plus _js; for tag id d1 it
                // calls d1_js().
                onclick = "onclick=\"javascript:" + tagid + "_js();\"";
            }

            // The tooltip set in Control_Loaded (channel id and description) becomes an
            // HTML-encoded title attribute. It shares the onclick string, so both land in the same
            // attribute slot of the div.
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

            // Left and top are shifted by 1 and 2 pixels. Line-height equals height, so a single
            // line sits vertically centred. The div's text is the current Content, HTML-encoded.
            String tagcontent = String.Format("<div id=\"{0}\" style=\"position:absolute;line-height:{3}px;left:{1}px;width:{2}px;height:{3}px;top:{4}px;font-family:'{5}','Serif';font-style:{6};font-size:{7}px;font-weight:{8};{10}\" {11}>{9}</div>",
                    tagid, left + 1, width, height, top + 2, fontfamily, fontstyle, fontsize, fontweight, System.Net.WebUtility.HtmlEncode(Content.ToString()), style, onclick);

            tag.taghtml = tagcontent;

            String ontag = "";
            String offtag = "";
            // ontag and offtag are built as the entries of a JavaScript object: a background entry
            // (transparent when the brush is missing or not solid), then a colour entry joined by
            // a comma.
            if ((OnBackground != null) && OnBackground is SolidColorBrush)
            {
                var rgb = (OnBackground as SolidColorBrush).Color;
                ontag = String.Format("\"background-color\":\"rgb({0},{1},{2})\"", rgb.R, rgb.G, rgb.B);
            }
            else
            {
                ontag = "\"background-color\":\"transparent\"";
            }
            if ((OffBackground != null) && OffBackground is SolidColorBrush)
            {
                var rgb = (OffBackground as SolidColorBrush).Color;
                offtag = String.Format("\"background-color\":\"rgb({0},{1},{2})\"", rgb.R, rgb.G, rgb.B);
            }
            else
            {
                offtag = "\"background-color\":\"transparent\"";
            }

            if ((OnForeground != null) && OnForeground is SolidColorBrush)
            {
                if (ontag == "")
                {
                    var rgb = (OnForeground as SolidColorBrush).Color;
                    ontag = String.Format("color:\"rgb({0},{1},{2})\"", rgb.R, rgb.G, rgb.B);
                }
                else
                {
                    var rgb = (OnForeground as SolidColorBrush).Color;
                    ontag += String.Format(",color:\"rgb({0},{1},{2})\"", rgb.R, rgb.G, rgb.B);
                }
            }
            if ((OffForeground != null) && OffForeground is SolidColorBrush)
            {
                if (offtag == "")
                {
                    var rgb = (OffForeground as SolidColorBrush).Color;
                    offtag = String.Format("color:\"rgb({0},{1},{2})\"", rgb.R, rgb.G, rgb.B);
                }
                else
                {
                    var rgb = (OffForeground as SolidColorBrush).Color;
                    offtag += String.Format(",color:\"rgb({0},{1},{2})\"", rgb.R, rgb.G, rgb.B);
                }
            }
            // Braces wrap the collected entries. A green on-background with the default red
            // foreground gives {"background-color":"rgb(0,128,0)",color:"rgb(255,0,0)"}.
            if (ontag != "")
            {
                ontag = "{" + ontag + "}";
            }
            if (offtag != "")
            {
                offtag = "{" + offtag + "}";
            }

            // digitalObj receives the tag id, both texts escaped for single-quoted JavaScript
            // strings, and the on and off style objects unquoted.
            tag.tagscript = String.Format("new digitalObj('{0}','{1}','{2}',{3},{4})", tagid, JsStringEncode(OnText), JsStringEncode(OffText), ontag, offtag);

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

        /// <summary>
        /// Binds only when ChannelName is non-empty and an environment exists whose mode is past
        /// Stop. Otherwise nothing changes and the placeholder text stays.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ChannelName))
            {
                if ((Env.Instance != null) && (Env.Current.Mode > EnvMode.Stop))
                {
                    // Saved before any red is applied so OnUpdate can restore it; a control
                    // loaded again while red keeps the background saved before.
                    if (this.Background != _badbackground)
                        _background = this.Background;
                    ch = Env.Current.GetChannel(ChannelName);

                    if (ch != null)
                    {
                        // The tooltip and the first OnUpdate run before subscribing, so the
                        // current value shows at once instead of after the next change.
                        this.ToolTip = string.Format("{0}({1})", ch.FullId, ch.Description);
                        OnUpdate();
                        ch.ValueChanged += new EventHandler(Channel_ValueChanged);
                    }
                    else
                    {
                        if (Env.Current.Mode > EnvMode.Stop)
                        {
                            this.Background = _badbackground;
                        }
                        
                        // Showing the channel name in place of a value makes the failed binding
                        // visible on screen.
                        this.Content = ChannelName;
                    }
                }
            }
        }

        #region IChannelControl 接口

        /// <summary>
        /// Dispatcher.Invoke runs OnUpdate on the control's own thread and waits for it, whichever
        /// thread raises the event. Any exception from the dispatch, such as a dispatcher that has
        /// shut down, is swallowed.
        /// </summary>
        void Channel_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(new Update(OnUpdate));
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Parameterless delegate type used only to hand OnUpdate to Dispatcher.Invoke.
        /// </summary>
        delegate void Update();
        /// <summary>
        /// Works out the status colour first, then the value. A bad status puts red in place. A
        /// good status restores the saved background only when red is showing. The value then
        /// chooses the on or off brushes and text.
        /// </summary>
        void OnUpdate()
        {
            try
            {
                if (this.ch != null)
                {
                    // The on/off backgrounds set below leave red in place, so a bad channel
                    // stays red whatever its value.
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

                    try
                    {
                        // Convert.ChangeType accepts booleans, numbers (non-zero is true, so 2
                        // gives on and 0 gives off) and the strings true and false in any case.
                        // Null or any other value throws, and the empty catch keeps the previous
                        // text and colours.
                        bool on = (bool)System.Convert.ChangeType(ch.Value, typeof(System.Boolean));
                        if (on)
                        {
                            if (this.Background != _badbackground)
                                this.Background = OnBackground;
                            this.Foreground = OnForeground;
                            this.Content = OnText;
                        }
                        else
                        {
                            if (this.Background != _badbackground)
                                this.Background = OffBackground;
                            this.Foreground = OffForeground;
                            this.Content = OffText;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
                return;
            }
        }

        ~OnOffTextControl()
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
        /// which does nothing here, so changing ChannelName after load does not rebind the control.
        /// </summary>
        private static void OnChannelNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            OnOffTextControl ctrl = o as OnOffTextControl;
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

        public Brush OnBackground
        {
            get { return (Brush)GetValue(OnBackgroundProperty); }
            set { SetValue(OnBackgroundProperty, value); }
        }
        public Brush OffBackground
        {
            get { return (Brush)GetValue(OffBackgroundProperty); }
            set { SetValue(OffBackgroundProperty, value); }
        }
        public Brush OnForeground
        {
            get { return (Brush)GetValue(OnForegroundProperty); }
            set { SetValue(OnForegroundProperty, value); }
        }
        public Brush OffForeground
        {
            get { return (Brush)GetValue(OffForegroundProperty); }
            set { SetValue(OffForegroundProperty, value); }
        }
        public String OnText
        {
            get { return (String)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }
        public String OffText
        {
            get { return (String)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }
     
        #endregion


        #region IChannelControl 成员

        /// <summary>
        /// Returns a fixed display name for the control type, not the current value.
        /// </summary>
        public override string ToString()
        {
            return "数字量状态";
        }

        /// <summary>
        /// Detaches from the channel on request. After this, OnUpdate does nothing until a later
        /// Loaded binds again.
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
