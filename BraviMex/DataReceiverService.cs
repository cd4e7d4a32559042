/*
 * Serves live channel data to remote WCF clients, with one service instance per session. A
 * successful Login sets the session's login flag and creates a ClientData that holds the user
 * level. RegChannels then binds client-chosen IDs to channel names inside that ClientData.
 * GetChannelData and its two GZip variants return only the registered channels updated since the
 * previous read, and the first read of the instance returns all of them. The name-based reads look
 * channels up directly on each call instead. Writes compare the user level with each channel's
 * level before converting the text value, and Class_ClientCount tracks instances through the
 * constructor and finalizer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Xml;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Diagnostics;
using NorleRel.Common;
using NorleRel.Interfaces;

namespace BraviMex
{
    /// <summary>
    /// 用于远程接收实时数据的类
    /// </summary>
    /// <remarks>
    /// 通过连接后返回测点列表，然后读取测点数据
    /// </remarks>
    /// 
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class DataReceiverService : IDataReceiverService
    {
        /// <summary>
        /// Each new session instance raises the shared count; the finalizer lowers it only when the
        /// garbage collector finalizes the instance, not when End is called.
        /// </summary>
        public DataReceiverService() {
            Class_ClientCount.Inc();
        }

        ~DataReceiverService() {
            Class_ClientCount.Dec();
        }

        /// <summary>
        /// Created only by a successful Login and cleared by End; every read and write path checks
        /// it together with blogin.
        /// </summary>
        ClientData _clientData = null;
        bool blogin = false;

        /// <summary>
        /// Shared by GetChannelData, GetGZipXmlChannelData and GetGZipStringChannelData, so
        /// whichever of them runs first forces one full read; once cleared it stays false for the
        /// life of the instance.
        /// </summary>
        bool firstRead = true;

        #region IDataReceiverService 成员

        /// <summary>
        /// 获取测点数量
        /// </summary>
        /// <returns></returns>
        public int GetChannelCount() {
            // Needs no login; yields 0 when no environment instance exists.
            if (Env.Instance != null)
                return Env.Current.CommunicationPlugins.ChannelArray.Length;
            return 0;
        }

        /// <summary>
        /// 取得列表
        /// </summary>
        /// <param name="startpos"></param>
        /// <returns></returns>
        public ChannelInfo[] GetChannelList(int startpos) {
            // Returns a page of at most 2000 channels starting at startpos, and an empty array
            // when not logged in or when startpos is at or past the end. With 4500 channels, calls
            // with 0, 2000 and 4000 return 2000, 2000 and 500 entries.
            List<ChannelInfo> list = new List<ChannelInfo>();
            if (Env.Instance != null && blogin) {
                IChannel[] channels = Env.Current.CommunicationPlugins.ChannelArray;
                int count = channels.Length;
                int cnt = 0;
                if (startpos < count)
                    for (int i = startpos; i < count; i++) {
                        IChannel channel = channels[i];
                        ChannelInfo info = new ChannelInfo();
                        info.Name = channel.Name;
                        info.Level = channel.Level;
                        info.PluginId = channel.PluginId;
                        info.RangeMax = channel.RangeMax;
                        info.RangeMin = channel.RangeMin;
                        info.Unit = channel.Unit;
                        info.IsReadOnly = channel.IsReadOnly;
                        // The type is sent as its ToString text here, while the data methods send
                        // Type.Name.
                        info.Type = channel.Type.ToString();
                        info.DeadZone = channel.DeadZone;
                        info.Description = channel.Description;
                        list.Add(info);

                        cnt++;
                        //最大一次传送2000
                        if (cnt >=2000)
                            break;
                    }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public bool Login(string user, string pwd) {
            if (Env.Instance != null) {
                // Only a level above zero counts as success. A failed attempt clears blogin, which
                // locks every gated method even if a ClientData from an earlier login remains. A
                // new successful login replaces ClientData, so earlier registrations are lost and
                // RegChannels must be called again.
                int level = Env.Current.Project.CheckUserLevel(user, pwd);
                blogin = level > 0;
                if (blogin) {
                    _clientData = new ClientData(level);

                }
            }
            return blogin;
        }
        /// <summary>
        /// 结束
        /// </summary>
        public void End() {
            // After this, every gated method on the instance behaves as logged out until Login
            // succeeds again.
            blogin = false;
            _clientData = null;
        }

        /// <summary>
        /// 写值（单点、
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="value"></param>
        public void WriteChannelData(string channelName, string value) {
            // The call is one-way, so a write made while logged out is dropped with no reply to
            // the client.
            if (blogin) {
                if(_clientData != null)
                    SetTagValue(channelName, value, _clientData.UserLevel);
            }
        }

        /// <summary>
        /// 写值(数组)
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="value"></param>
        public void WriteChannelsData(string[] channelName, string[] value) {
            if (blogin) {
                if (_clientData != null) {
                    // Both arrays must have the same length; on a mismatch nothing is written, not
                    // even the matching prefix.
                    int count = channelName.Length;
                    if (count == value.Length)
                        for (int i = 0; i < count; i++) {
                            SetTagValue(channelName[i], value[i], _clientData.UserLevel);
                        }
                }
            }
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="value"></param>
        /// <param name="userLevel"></param>
        private void SetTagValue(string tagName, string value,int userLevel) {
            // Nothing is written while the runtime is not running, and empty or unknown tag names
            // are skipped without logging. A user level below the channel level is logged and
            // refused; for example, level 2 on a level 3 channel writes nothing. A null conversion
            // result also leaves the value unchanged, and conversion or assignment exceptions are
            // logged as warnings instead of being raised.
            if (Env.Instance == null || !Env.Current.IsRuning) return;

            if (tagName != "") {
                IChannel tag = Env.Current.GetChannel(tagName);
                if (tag != null) {
                    if (userLevel < tag.Level) {
                        Env.Current.Logger.LogError("WCFService", "权限不够,不能设置数据:" + tagName);
                        return;
                    }

                    try {
                        object objval = StringToValue.ToValue(tag.Type, value);
                        if (objval != null) {
                            tag.Value = objval;

                        }
                    }
                    catch (Exception ex) {
                        Env.Current.Logger.LogWarning("WCFService", "设置" + tagName + "错误:" + ex.Message);
                    }
                }

            }
        }

        /// <summary>
        /// 读数据
        /// </summary>
        /// <param name="all"></param>
        /// <returns></returns>
        public ChannelState[] GetChannelData(bool all = false) {
            // When logged out, this returns one placeholder with ServerID -1 and status NotUsed
            // instead of an empty array. When logged in, an empty array means nothing changed
            // since the last read.
            List<ChannelState> list = new List<ChannelState>();
            if (blogin && _clientData != null) {
                // The first read forces a full snapshot whatever the caller passed for all.
                if (firstRead) {
                    all = true;
                    firstRead = false;
                }
                return _clientData.GetData(all);
            }
            ChannelState cs = new ChannelState();
            cs.ServerID = -1;
            cs.Status = ChannelStatusFlags.NotUsed;
            cs.Type = "Int32";
            cs.ModifyTime = DateTime.Now;
            list.Add(cs);
            return list.ToArray();
        }
        // 获取xml压缩数据  
        public byte[] GetGZipXmlChannelData(bool all = false)
        {
            // Gated like GetChannelData, but every failure, logged-out state or empty change set
            // yields the same empty byte array.
            if (blogin)
            {
                if (_clientData != null)
                {
                    if (firstRead)
                    {
                        all = true;
                        firstRead = false;
                    }
                    ChannelState[] states = _clientData.GetData(all);
                    if (states.Length > 0)
                    {
                        try
                        {
                            // Builds datas/data elements with id, state, type, time and value
                            // attributes. The time format does not pad month, day, minute or
                            // second, so 9 minutes 5 seconds past 14 reads 14:9:5.
                            XmlDocument doc = new XmlDocument();
                            XmlElement root = doc.CreateElement("datas");
                            
                            foreach (ChannelState cs in states) {
                                XmlElement drElement = doc.CreateElement("data");
                                drElement.SetAttribute("id", cs.ServerID.ToString());
                                drElement.SetAttribute("state", ((int)cs.Status).ToString());
                                drElement.SetAttribute("type", cs.Type);
                                drElement.SetAttribute("time", cs.ModifyTime.ToString("yyyy-M-d HH:m:s"));
                                drElement.SetAttribute("value", cs.Value);

                                root.AppendChild(drElement);
                            }
                            doc.AppendChild(root);


                            MemoryStream outstream = new MemoryStream();
                            doc.Save(outstream);

                          // A null result from compression falls through to the empty array below.
                          byte[] zipped = GZip.GZipStream(outstream);
                          if (zipped != null)
                              return zipped;
                        }
                        catch (Exception e) {
						// Exceptions are written to the event log and the caller receives an empty
						// array.
						EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
                        }
                    }
                }
            }

            return new byte[0];
        }

        // 获取压缩数据  
        public byte[] GetGZipStringChannelData(bool all = false)
        {
            // Same change-tracked read as the XML variant, but encoded as lines of
            // id,status,type,time,value ending in CRLF, converted to UTF-8 and then compressed.
            if (blogin)
            {
                if (_clientData != null)
                {
                    if (firstRead)
                    {
                        all = true;
                        firstRead = false;
                    }
                    ChannelState[] states = _clientData.GetData(all);
                    if (states.Length > 0)
                    {
                        try
                        {
                            StringBuilder sb=new StringBuilder ();
                            foreach (ChannelState cs in states) {
                                sb.AppendFormat("{0},{1},{2},{3},{4}\r\n", cs.ServerID, (int)cs.Status, cs.Type, cs.ModifyTime.ToString("yyyy-M-d HH:m:s"), cs.Value);
                            }

                            byte[] zipped = GZip.GZipStream(new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString())));
                            if (zipped != null)
                                return zipped;
                        }
                        catch (Exception e) {
						EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
                        }
                    }
                }
            }

            return new byte[0];
        }


        // 获取压缩数据  
        public byte[] GetGZipStringsChannelData(RegChannel[] readChannels)
        {
            // Reads the named channels directly from the runtime, without ClientData registration,
            // change tracking or firstRead. Every call therefore returns current values, tagged
            // with the caller's ChannelID. Names that are not found are left out of the output.
            if (blogin && readChannels.Length > 0)
            {
                if (Env.Instance != null)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();

                        foreach (RegChannel rch in readChannels)
                        {
                            IChannel ch = Env.Current.GetChannel(rch.ChannelName);
                            if (ch != null) {
                                sb.AppendFormat("{0},{1},{2},{3},{4}\r\n", rch.ChannelID, (int)ch.StatusFlags, ch.Type.Name, ch.ModifyTime.ToString("yyyy-M-d HH:m:s"), ch.Value.ToString());
                            }
                        }

                        byte[] zipped = GZip.GZipStream(new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString())));
                        if (zipped != null)
                            return zipped;
                    }
                    catch (Exception e) {
						EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
                    }
                }
            }

            return new byte[0];
        }
        // 获取xml压缩数据  
        public byte[] GetGZipChannelsData(RegChannel[] readChannels)
        {
            // XML counterpart of GetGZipStringsChannelData; it uses the same element layout as
            // GetGZipXmlChannelData, with the id taken from the caller's ChannelID.
            if (blogin && readChannels.Length > 0)
            {
                if (Env.Instance != null)
                {
                    try
                    {


                        XmlDocument doc = new XmlDocument();
                        XmlElement root = doc.CreateElement("datas");

                        foreach (RegChannel rch in readChannels)
                        {
                            IChannel ch = Env.Current.GetChannel(rch.ChannelName);
                            if (ch != null) {
                                XmlElement drElement = doc.CreateElement("data");
                                drElement.SetAttribute("id", rch.ChannelID.ToString());
                                drElement.SetAttribute("state", ((int)ch.StatusFlags).ToString());
                                drElement.SetAttribute("type", ch.Type.Name);
                                drElement.SetAttribute("time", ch.ModifyTime.ToString("yyyy-M-d HH:m:s"));
                                drElement.SetAttribute("value", ch.Value.ToString());

                                root.AppendChild(drElement);
                            }
                        }

                        doc.AppendChild(root);


                        MemoryStream outstream = new MemoryStream();
                        doc.Save(outstream);

                        byte[] zipped = GZip.GZipStream(outstream);
                        if (zipped != null)
                            return zipped;
                    }
                    catch (Exception e) {
						EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
                    }
                }
            }

            return new byte[0];
        }

      


        /// <summary>
        /// 读数据
        /// </summary>
        /// <param name="readChannels"></param>
        /// <returns></returns>
        public  ChannelState[] GetChannelsData(RegChannel[] readChannels)
        {
            // Returns uncompressed states for the named channels, skipping unknown names. Unlike
            // GetChannelData, it returns an empty array rather than a placeholder when logged out.
            List<ChannelState> list = new List<ChannelState>();

            if (blogin && readChannels.Length > 0)
            {
                if (Env.Instance != null)
                {
                    foreach (RegChannel rch in readChannels)
                    {
                        IChannel ch = Env.Current.GetChannel(rch.ChannelName);
                        if (ch != null)
                        {
                            ChannelState cs = new ChannelState();
                            cs.ServerID = rch.ChannelID;
                            cs.ModifyTime = ch.ModifyTime;
                            cs.Status = ch.StatusFlags;
                            cs.Type = ch.Type.Name;
                            cs.Value = ch.Value.ToString();
                            list.Add(cs);
                        }
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// 注册测点对应的ID号
        /// </summary>
        /// <param name="chs"></param>
        /// <returns></returns>
        public  int RegChannels(RegChannel[] chs)
        {
            // Returns 0 when logged out, and -2 from InitChannels when no environment exists.
            // Otherwise it returns the count actually registered: 10 pairs with 2 unknown names
            // give 8.
            int cnt = 0;
            if (blogin && _clientData != null)
            {
                cnt = _clientData.InitChannels(chs);
            }

            return cnt;
        }

        #endregion



    }

    /// <summary>
    /// 客户类计数
    /// </summary>
    /// 
    public class Class_ClientCount
    {
        /// <summary>
        /// Inc and Dec change this under the syn lock; Count reads it without the lock.
        /// </summary>
        static int count = 0;

        static object syn = new object();

        /// <summary>
        /// 增加客户端计数
        /// </summary>
        public static void Inc() {
            lock (syn) {
                count++;
            }
        }

        /// <summary>
        /// 减少客户端计数
        /// </summary>
        public static void Dec() {
            lock (syn) {
                count--;
            }
        }


        /// <summary>
        /// 当前客户端数
        /// </summary>
        public static int Count { get { return count; } }

    }

    /// <summary>
    /// 客户端数据类 
    /// </summary>
    /// <remarks>
    /// 对于每一个客户端，均会new一个ClientData，来保存此客户端的一些数据属性
    /// </remarks>
    class ClientData
    {
        /// <summary>
        /// Holds one session's user level, registered channel states and the time of its last read.
        /// </summary>
        public ClientData(int l) {
            level = l;
        }

        int level = -1; //用户等级

        /// <summary>
        /// Starts at MinValue, so a first GetData includes every channel even when all is false.
        /// </summary>
        public DateTime LastTime = DateTime.MinValue;

        /// <summary>
        /// The same ChannelState objects are kept across reads; GetData refreshes them in place and
        /// returns those instances.
        /// </summary>
        public List<ChannelState> ChannelStateList = new List<ChannelState>();

        /// <summary>
        /// 取数据
        /// </summary>
        /// <param name="all"></param>
        /// <returns></returns>
        public ChannelState[] GetData(bool all = false) {
            // The time is captured before the scan, so an update that lands mid-scan after its
            // channel was checked still counts as newer at the next read. The >= test also means
            // an update stamped exactly at LastTime appears in two consecutive reads.
            DateTime rtime = DateTime.Now;

            List<ChannelState> newlist = new List<ChannelState>();
            foreach (ChannelState cs in ChannelStateList) {
                if (all || cs.Channel.ValueUpdateTime >= LastTime) {
                    cs.ModifyTime = cs.Channel.ModifyTime;
                    cs.Status = cs.Channel.StatusFlags;
                    cs.Type = cs.Channel.Type.Name;
                    cs.Value = cs.Channel.Value.ToString();
                    newlist.Add(cs);
                }
            }

            LastTime = rtime;

            return newlist.ToArray();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="chs"></param>
        /// <returns></returns>
        public int InitChannels(RegChannel[] chs)
        {
            // Any earlier registration is cleared, so a repeated call replaces the set; in debug
            // builds the assert fires first if the list is not empty.
            Debug.Assert(ChannelStateList.Count == 0);

            if (ChannelStateList.Count > 0)
                ChannelStateList.Clear();

            // Returns -2 with no environment, which keeps this case apart from 0, a call where no
            // names matched.
            if (Env.Instance == null)
                return -2;

            // Names that the runtime cannot resolve are dropped, and duplicates are registered
            // once per occurrence.
            foreach (RegChannel ch in chs)
            {
                ChannelState cs = new ChannelState();
                cs.ServerID = ch.ChannelID;
                cs.Channel = Env.Current.GetChannel(ch.ChannelName);
                if (cs.Channel != null)
                    ChannelStateList.Add(cs);
            }

            return ChannelStateList.Count;
        }

        /// <summary>
        /// 用户等级
        /// </summary>
        public int UserLevel { get { return level; } }
    }

    /// <summary>
    /// 测点状态信息类
    /// </summary>
    [DataContract]
    public class ChannelState
    {
        /// <summary>
        /// 测点在服务器上的ID
        /// </summary>
        [DataMember]
        public int ServerID;

        /// <summary>
        /// Not marked DataMember, so it stays a server-side link and is never serialized to
        /// clients.
        /// </summary>
        public IChannel Channel;

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public DateTime ModifyTime { get; set; }

        [DataMember]
        public ChannelStatusFlags Status { get; set; }
    }
}
