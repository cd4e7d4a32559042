/*
 * Declares the session-required WCF contract that DataReceiverService implements, together with
 * the data contracts ChannelInfo and RegChannel. End closes the session, and both write operations
 * are one-way, so they send no reply.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace BraviMex
{
    /// <summary>
    /// 实时数据接收服务接口
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDataReceiverService
    {
        [OperationContract]
        ChannelInfo[] GetChannelList(int startpos);

        [OperationContract]
        int GetChannelCount();

        [OperationContract(IsInitiating = true)]
        bool Login(string user, string pwd);

        /// <summary>
        /// Being terminating, it ends the session after this call, and the client sends no further
        /// operations on it.
        /// </summary>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void End();

        [OperationContract]
        ChannelState[] GetChannelData(bool all = false);

        [OperationContract]
        int RegChannels(RegChannel[] chs);

        /// <summary>
        /// One-way: refused, failed or ignored writes are not reported back to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void WriteChannelData(string channelName, string value);

        [OperationContract(IsOneWay = true)]
        void WriteChannelsData(string[] channelName, string[] value);

        [OperationContract]
        byte[] GetGZipXmlChannelData(bool all = false);

        [OperationContract]
        byte[] GetGZipChannelsData(RegChannel[] readChannels);

        [OperationContract]
        ChannelState[] GetChannelsData(RegChannel[] readChannels);

        [OperationContract]
        byte[] GetGZipStringChannelData(bool all = false);

        [OperationContract]
        byte[] GetGZipStringsChannelData(RegChannel[] readChannels);
    }

    /// <summary>
    /// 测点信息
    /// </summary>
    [DataContract]
    public class ChannelInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PluginId { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public bool IsReadOnly { get; set; }

        [DataMember]
        public string Unit { get; set; }

        [DataMember]
        public double RangeMax { get; set; }

        [DataMember]
        public double RangeMin { get; set; }

        [DataMember]
        public int Level { get; set; }

        [DataMember]
        public double DeadZone { get; set; }

        [DataMember]
        public string Description { get; set; }
    }

    /// <summary>
    /// 注册测点(名称与ID)
    /// </summary>
    [DataContract]
    public class RegChannel
    {
        /// <summary>
        /// Looked up by name in the runtime; ChannelID is the client's own number and comes back as
        /// ServerID or the id attribute.
        /// </summary>
        [DataMember]
        public string ChannelName;

        [DataMember]
        public int ChannelID;
    }
}
