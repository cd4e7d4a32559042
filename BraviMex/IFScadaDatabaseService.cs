using System;
using System.Linq;
using System.ServiceModel;
using NorleRel.Archiver;

namespace BraviMex
{
    #region IBraviMex 成员

    /// <summary>
    /// FScada数据库服务接口
    /// </summary>
    [ServiceContract] //轮询方式  
    public interface IFScadaDatabaseService
    {
        /// <summary>
        /// 取得归档数据
        /// </summary>
        /// <param name="from">开始时间</param>
        /// <param name="to">结束时间</param>
        /// <param name="channelnames">测点名称数据组</param>
        /// <param name="TabName">时标名称</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetArchiverChannelsData(DateTime from, DateTime to, string[] channelnames, string TabName);

        /// <summary>
        /// 取得归档数据
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="channelname"></param>
        /// <param name="TabName"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetArchiverChannelData(DateTime from, DateTime to, string channelname, string TabName);

        /// <summary>
        /// 取通用归档数据
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="channelnames"></param>
        /// <param name="TabName"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetClArchiverChannelsData(DateTime from, DateTime to, string[] channelnames, string TabName);

        /// <summary>
        /// 取通用归档数据
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="channelname"></param>
        /// <param name="TabName"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetClArchiverChannelData(DateTime from, DateTime to, string channelname, string TabName);

        /// <summary>
        /// 取得归档转换规则
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetArchiverRule();
    }
    #endregion
}
