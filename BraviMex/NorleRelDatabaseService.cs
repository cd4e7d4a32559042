/*
 * Serves archived history and archive rule metadata to WCF clients through a single shared service
 * instance. The four data methods check the time range and names, ask ArchiverMain or
 * ClArchiverMain for a DataTable, then serialize and compress it with SerialDataTable. Every
 * failure path returns an empty byte array, and exceptions are written to the event log.
 * GetArchiverRule builds a rule and tag document from both archivers' settings and compresses it.
 * The static helpers return the same content as uncompressed XmlDocument objects and return null
 * on failure.
 */
using System;
using System.IO;
using System.ServiceModel;
using NorleRel.Common;
using NorleRel.Interfaces;
using NorleRel.Archiver;
using System.Data;
using System.Diagnostics;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rule = NorleRel.Archiver.Rule;

namespace BraviMex
{
    /// <summary>
    /// BraviMex采集服务类
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class NorleRelDatabaseService : IFScadaDatabaseService
    {

        /// <summary>
        /// The range must be strictly forward: when to equals from, nothing is queried. Each name
        /// must have exactly one dot, so "Plc1.Temp" becomes PluginId "Plc1" and ChannelName
        /// "Temp". Names such as "Temp" or "A.B.C" are skipped silently, and the query still runs
        /// if every name was skipped.
        /// </summary>
        public byte[] GetArchiverChannelsData(DateTime from, DateTime to, string[] channelnames, string TabName)
        {
            try
            {
                if (to > from && channelnames.Length > 0 && TabName != "")
                {
                    List<NorleRel.Archiver.ChannelInfo> cnlist = new List<NorleRel.Archiver.ChannelInfo>();
                    foreach (string cn in channelnames)
                    {
                        string[] spls = cn.Split('.');
                        if (spls.Length == 2)
                        {
                            NorleRel.Archiver.ChannelInfo cnf = new NorleRel.Archiver.ChannelInfo();
                            cnf.PluginId = spls[0];
                            cnf.ChannelName = spls[1];
                            cnlist.Add(cnf);
                        }
                    }
                    // Standard archiver; the result is compressed only when a table comes back.
                    DataTable dt = ArchiverMain.Current.GetChannelData(from, to, cnlist, TabName);
                    if (dt != null)
                    {
                        byte[] bytes = SerialDataTable(dt);
                        if (bytes != null)
                        {
                            return bytes;//压缩
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return new byte[0];
        }

        /// <summary>
        /// The single name is passed through whole, without the PluginId split used by the array
        /// form.
        /// </summary>
        public byte[] GetArchiverChannelData(DateTime from, DateTime to, string channelname, string TabName)
        {
            try
            {
                if (to > from && channelname != "" && TabName != "")
                {
                    DataTable dt = ArchiverMain.Current.GetChannelData(from, to, channelname, TabName);
                    if (dt != null)
                    {
                        byte[] bytes = SerialDataTable(dt);
                        if (bytes != null)
                        {
                            return bytes;//压缩
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return  new byte[0] ;
        }

        /// <summary>
        /// Same name parsing as GetArchiverChannelsData, but the query goes to ClArchiverMain.
        /// </summary>
        public byte[] GetClArchiverChannelsData(DateTime from, DateTime to, string[] channelnames, string TabName)
        {
            try
            {
                if (to > from && channelnames.Length > 0 && TabName != "")
                {
                    List<NorleRel.Archiver.ChannelInfo> cnlist = new List<NorleRel.Archiver.ChannelInfo>();
                    foreach (string cn in channelnames)
                    {
                        string[] spls = cn.Split('.');
                        if (spls.Length == 2)
                        {
                            NorleRel.Archiver.ChannelInfo cnf = new NorleRel.Archiver.ChannelInfo();
                            cnf.PluginId = spls[0];
                            cnf.ChannelName = spls[1];
                            cnlist.Add(cnf);
                        }
                    }
                    DataTable dt = ClArchiverMain.Current.GetChannelData(from, to, cnlist, TabName);
                    if (dt != null)
                    {
                        // Serializing a DataTable needs a table name, so an unnamed result takes
                        // TabName to avoid an exception during serialization.
                        if (string.IsNullOrEmpty(dt.TableName))
                        {
                            dt.TableName = TabName;
                        }
                        byte[] bytes = SerialDataTable(dt);
                        if (bytes != null)
                        {
                            return bytes;//压缩
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return new byte[0];
        }

        /// <summary>
        /// Single-name ClArchiverMain query, with the same table-name fallback before
        /// serialization.
        /// </summary>
        public byte[] GetClArchiverChannelData(DateTime from, DateTime to, string channelname, string TabName)
        {
            try
            {
                if (to > from && channelname != "" && TabName != "")
                {
                    DataTable dt = ClArchiverMain.Current.GetChannelData(from, to, channelname, TabName);
                    if (dt != null)
                    {
                        if (string.IsNullOrEmpty(dt.TableName))
                        {
                            dt.TableName = TabName;
                        }
                        byte[] bytes = SerialDataTable(dt);
                        if (bytes != null)
                        {
                            return bytes;//压缩
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return new byte[0];
        }

        /// <summary>
        /// 序列化数据表
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private byte[] SerialDataTable(DataTable dt)
        {
            // XmlSerializer writes the table through its own XML support, schema included. Flush
            // moves buffered output into the stream before compression reads it. Any exception
            // returns null, which the public methods turn into an empty array.
            try
            {
                var stream = new MemoryStream();
                XmlWriter writer = XmlWriter.Create(stream);
                XmlSerializer serializer = new XmlSerializer(typeof(DataTable));

                serializer.Serialize(writer, dt);
                writer.Flush();
                return GZip.GZipStream(stream);
            }
            catch (Exception e)
            {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return null;
        }
        /// <summary>
        /// 数据表(含架构)转为XML
        /// </summary>
        private static XmlDocument TableXml(DataTable dt)
        {
            // WriteSchema embeds the column definitions with the rows so a reader can rebuild the
            // table's types; the text is then parsed into an XmlDocument.
            StringWriter writer = new StringWriter();
            dt.WriteXml(writer, XmlWriteMode.WriteSchema);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(writer.ToString());
            return doc;
        }
        #region 获取参数属性,定义的测点属性等

        /// <summary>
        /// 获取转换规则XML
        /// </summary>
        /// <returns></returns>
        public byte[] GetArchiverRule()
        {
            // Produces root, then an archiver or clarchiver section, then rule elements carrying
            // name, then tag elements with name, type, unit, max, min and desc. A section appears
            // only when that archiver has archiving enabled, so with both disabled the result is a
            // compressed empty root.
            try {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("root");
                if (ArchiverMain.Current.DatabaseSettings.EnableArchiving)
                {
                    XmlElement archiver = doc.CreateElement("archiver");
                Rule[] rules = ArchiverMain.Current.ChannelsSettings.Rules;
                foreach (Rule rule in rules) {
                    XmlElement ruleElement = doc.CreateElement("rule");
                    ruleElement.SetAttribute("name", rule.Name);
                    foreach (string ch in rule.ChannelNames) {
                        XmlElement channel = doc.CreateElement("tag");
                        IChannel icn = Env.Current.GetChannel(ch);
                        // A channel named in a rule but absent from the runtime is left out, while
                        // its rule element is still written.
                        if(icn != null) //判断是否有测点配置改变
                        {
                            channel.SetAttribute("name", ch);
                            channel.SetAttribute("type", icn.Type.Name);
                        channel.SetAttribute("unit", icn.Unit);
                        channel.SetAttribute("max", icn.RangeMax.ToString());
                        channel.SetAttribute("min", icn.RangeMin.ToString());
                            channel.SetAttribute("desc", icn.Description);

                            ruleElement.AppendChild(channel);
                        }
                }
                    archiver.AppendChild(ruleElement);
                }
                root.AppendChild(archiver);
                }
                // Same structure for the second archiver, placed under clarchiver.
                if (ClArchiverMain.Current.DatabaseSettings.EnableArchiving)
                {
                    XmlElement clarchiver = doc.CreateElement("clarchiver");
                    Rule[] rules = ClArchiverMain.Current.ChannelsSettings.Rules;
                    foreach (Rule rule in rules)
                    {
                        XmlElement ruleElement = doc.CreateElement("rule");
                        ruleElement.SetAttribute("name", rule.Name);
                        foreach (string ch in rule.ChannelNames)
                        {
                            XmlElement channel = doc.CreateElement("tag");
                            IChannel icn = Env.Current.GetChannel(ch);
                            if (icn != null) //判断是否有测点配置改变
                            {
                                channel.SetAttribute("name", ch);
                                channel.SetAttribute("type", icn.Type.Name);
                                channel.SetAttribute("unit", icn.Unit);
                                channel.SetAttribute("max", icn.RangeMax.ToString());
                                channel.SetAttribute("min", icn.RangeMin.ToString());
                                channel.SetAttribute("desc", icn.Description);
                                ruleElement.AppendChild(channel);
                            }
                        }
                        clarchiver.AppendChild(ruleElement);
                    }
                    root.AppendChild(clarchiver);
                }
                doc.AppendChild(root);
                MemoryStream outstream = new MemoryStream();
                doc.Save(outstream);
                return GZip.GZipStream(outstream);
            }
            catch (Exception e) {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
			return new byte[0];
        }

        /// <summary>
        /// 取得参数属性的XML
        /// </summary>
        /// <returns></returns>
        public static XmlDocument GetHisTagsXml() {
            // Builds the same document as GetArchiverRule but returns it uncompressed, or null
            // after logging an exception.
            try {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("root");
                if (ArchiverMain.Current.DatabaseSettings.EnableArchiving)
                {
                    XmlElement archiver = doc.CreateElement("archiver");
                Rule[] rules = ArchiverMain.Current.ChannelsSettings.Rules;
                foreach (Rule rule in rules) {
                    XmlElement ruleElement = doc.CreateElement("rule");
                    ruleElement.SetAttribute("name", rule.Name);
                    foreach (string ch in rule.ChannelNames) {
                        XmlElement channel = doc.CreateElement("tag");
                        IChannel icn = Env.Current.GetChannel(ch);
                        if(icn != null) //判断是否有测点配置改变
                        {
                            channel.SetAttribute("name", ch);
                            channel.SetAttribute("type", icn.Type.Name);
                            channel.SetAttribute("unit", icn.Unit);
                        channel.SetAttribute("max", icn.RangeMax.ToString());
                        channel.SetAttribute("min", icn.RangeMin.ToString());
                            channel.SetAttribute("desc", icn.Description);
                            ruleElement.AppendChild(channel);
                        }
                }
                    archiver.AppendChild(ruleElement);
                }
                root.AppendChild(archiver);
                }
                if (ClArchiverMain.Current.DatabaseSettings.EnableArchiving)
                {
                    XmlElement clarchiver = doc.CreateElement("clarchiver");
                    Rule[] rules = ClArchiverMain.Current.ChannelsSettings.Rules;
                    foreach (Rule rule in rules)
                    {
                        XmlElement ruleElement = doc.CreateElement("rule");
                        ruleElement.SetAttribute("name", rule.Name);
                        foreach (string ch in rule.ChannelNames)
                        {
                            XmlElement channel = doc.CreateElement("tag");
                            IChannel icn = Env.Current.GetChannel(ch);
                            if (icn != null) //判断是否有测点配置改变
                            {
                                channel.SetAttribute("name", ch);
                                channel.SetAttribute("type", icn.Type.Name);
                                channel.SetAttribute("unit", icn.Unit);
                                channel.SetAttribute("max", icn.RangeMax.ToString());
                                channel.SetAttribute("min", icn.RangeMin.ToString());
                            channel.SetAttribute("desc", icn.Description);
                                ruleElement.AppendChild(channel);
                }
                }
                        clarchiver.AppendChild(ruleElement);
                    }
                    root.AppendChild(clarchiver);
                }
                doc.AppendChild(root);
                return doc;
            }
            catch (Exception e) {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
			return null;
        }
        #endregion

        #region 获取归档数据

        /// <summary>
        /// 取得归档数据的XML
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="channelnames"></param>
        /// <param name="TabName"></param>
        /// <returns></returns>
        public static XmlDocument GetArchiverXmlChannelsData(DateTime from, DateTime to, string[] channelnames, string TabName) {
            // Uses the same name parsing and range checks as GetArchiverChannelsData but returns
            // TableXml output as an XmlDocument. Invalid input, a null table or an exception all
            // give null.
            try {
                if (to > from && channelnames.Length > 0 && TabName != "") {
                    List<NorleRel.Archiver.ChannelInfo> cnlist = new List<NorleRel.Archiver.ChannelInfo>();
                    foreach (string cn in channelnames) {
                        string[] spls = cn.Split('.');
                        if (spls.Length == 2) {
                            NorleRel.Archiver.ChannelInfo cnf = new NorleRel.Archiver.ChannelInfo();
                            cnf.PluginId = spls[0];
                            cnf.ChannelName = spls[1];
                            cnlist.Add(cnf);
                        }
                    }

                    DataTable dt = ArchiverMain.Current.GetChannelData(from, to, cnlist, TabName);
                    if (dt != null)
                        return TableXml(dt);
                }
            }
            catch (Exception e) { 
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return null;
		}

        /// <summary>
        /// 取得通用归档数据的XML
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="channelnames"></param>
        /// <param name="TabName"></param>
        /// <returns></returns>
        public static XmlDocument GetClArchiverXmlChannelsData(DateTime from, DateTime to, string[] channelnames, string TabName)
        {
            // ClArchiverMain counterpart; unlike GetClArchiverChannelsData, it sets no table name
            // before conversion.
            try
            {
                if (to > from && channelnames.Length > 0 && TabName != "")
                {
                    List<NorleRel.Archiver.ChannelInfo> cnlist = new List<NorleRel.Archiver.ChannelInfo>();
                    foreach (string cn in channelnames)
                    {
                        string[] spls = cn.Split('.');
                        if (spls.Length == 2)
                        {
                            NorleRel.Archiver.ChannelInfo cnf = new NorleRel.Archiver.ChannelInfo();
                            cnf.PluginId = spls[0];
                            cnf.ChannelName = spls[1];
                            cnlist.Add(cnf);
                        }
                    }

                    DataTable dt = ClArchiverMain.Current.GetChannelData(from, to, cnlist, TabName);
                    if (dt != null)
                        return TableXml(dt);
                }
            }
            catch (Exception e)
            {
                EventWriter.LogEvent(e.Message, EventLogEntryType.Error);
            }
            return null;
		}
        #endregion
    }
}
