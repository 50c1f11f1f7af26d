/*
 * Defines plain record types whose properties are all strings that default to string.Empty, plus
 * wrappers that inherit from Msg and add a data list of one record type. SCCGMsg, TBCGMsg and
 * TBQKMsg hold lists of SCCG, TBCG and TBQK respectively, and TBQK in turn nests a list of
 * ChildrenList entries, giving a two-level shape. No type here has behaviour, and values such as
 * sizes, dates and ids stay as text, so any parsing happens in the code that reads them.
 */
using CloudBiddingFileTool.Class;

namespace CloudBiddingFileTool.Class.HttpEntitys;

/// <summary>
/// Every field here, including ids, sizes and the zbStartDate and zbEndDate pair, is text, and an
/// unset field reads as an empty string rather than null, so a null check alone does not catch a
/// missing value.
/// </summary>
internal class SCCG{
    public string xmcode{get;set;} =string.Empty;
    public string xmmingch{get;set;} =string.Empty;
    public string ssfbiaoid{get;set;} =string.Empty;
    public string fenbname{get;set;} =string.Empty;
    public string ssfbaoid{get;set;} =string.Empty;
    public string baohao{get;set;} =string.Empty;
    public string lunc{get;set;} =string.Empty;
    public string zbStartDate{get;set;} =string.Empty;
    public string zbEndDate{get;set;} =string.Empty;
    public string filetype{get;set;} =string.Empty;
    public string id{get;set;} =string.Empty;
    public string chunkId{get;set;} =string.Empty;
    public string filesize{get;set;} =string.Empty;
    public string uploadtime{get;set;} =string.Empty;
    public string bbwjxxID{get;set;} =string.Empty;
    public string wjxqID{get;set;} =string.Empty;
    public string identifier{get;set;} =string.Empty;
    public string bbwjscxxID{get;set;} =string.Empty;
    public string tjzt{get;set;} =string.Empty;
}
internal class SCCGMsg: Msg
{
    /// <summary>
    /// The list starts empty, so a freshly built wrapper can be enumerated without a null check,
    /// though the public setter can still replace it with null.
    /// </summary>
    public System.Collections.Generic.List<SCCG> data{get;set;}=new System.Collections.Generic.List<SCCG> ();
}
internal class TBCG{
    public string xmmingch{get;set;} =string.Empty;
    public string fenbname{get;set;} =string.Empty;
    public string baohao{get;set;} =string.Empty;
    public string filetype{get;set;} =string.Empty;
    public string filesize{get;set;} =string.Empty;
    public string version{get;set;} =string.Empty;
    public string lunc{get;set;} =string.Empty;
    public string uploadtime{get;set;} =string.Empty;
}
internal class TBCGMsg: Msg
{
    public System.Collections.Generic.List<TBCG> data{get;set;}=new System.Collections.Generic.List<TBCG> ();
}
/// <summary>
/// Groups the childrenList rows under one pair of fenBiao and fenBao ids and names, one level above
/// the per-file values kept in ChildrenList.
/// </summary>
internal class TBQK{
    public string fenBiaoId{get;set;} =string.Empty;
    public string fenBiaoName{get;set;} =string.Empty;
    public string fenBaoId{get;set;} =string.Empty;
    public string fenBaoName{get;set;} =string.Empty;
    public System.Collections.Generic.List<ChildrenList> childrenList{get;set;}=new System.Collections.Generic.List<ChildrenList> ();
}
internal class ChildrenList{
    public string fileType{get;set;} =string.Empty;
    public string fileSize{get;set;} =string.Empty;
    public string banben{get;set;} =string.Empty;
    public string turnNum{get;set;} =string.Empty;
    public string status{get;set;} =string.Empty;
    public string uploadTime{get;set;} =string.Empty;
}
internal class TBQKMsg: Msg
{
    public System.Collections.Generic.List<TBQK> data{get;set;}=new System.Collections.Generic.List<TBQK> ();
}
/// <summary>
/// Holds nine text fields and no nested list, and like the other records every value defaults to an
/// empty string.
/// </summary>
internal class TBTJ{
    public string fbiaoId{get;set;} =string.Empty;
    public string fbiaoName{get;set;} =string.Empty;
    public string fbaoId{get;set;} =string.Empty;
    public string fbaoName{get;set;} =string.Empty;
    public string swwj{get;set;} =string.Empty;
    public string fzgjsw{get;set;} =string.Empty;
    public string jswj{get;set;} =string.Empty;
    public string fzgjjs{get;set;} =string.Empty;
    public string bjwj{get;set;} =string.Empty;
}
