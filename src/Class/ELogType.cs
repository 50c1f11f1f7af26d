/*
 * Defines the kinds of log messages as an enum whose members carry fixed integer codes.
 */
using CloudBiddingFileTool.Properties;
using System;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 消息类型
    /// </summary>
    enum ELogType
    {
        /// <summary>
        /// Codes run consecutively from 0 to 12.
        /// </summary>
        Start = 0,
        Stop = 1,
        Log = 2,
        Warning = 3,
        Error = 4,
        HtmlMessage = 5,
        CSharpMessage = 6,
        ServerMessage = 7,
        Progress = 8,
        ComputerID = 9,
        Retry = 10,
        ModifyNode = 11,
        HetFap = 12,
    }
}
