using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using My;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows.Forms;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using CloudBiddingFileTool.Class.HttpEntitys;
using SqlSugar;

namespace CloudBiddingFileTool
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Depth-first search that compares only leaf nodes (no children) against ID. Inner nodes
		/// are never matched themselves.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode GetBiddingNodeWJ(CBiddingNode node, string NodeWJ2LXID)
		{
			if (node.Children == null || node.Children.Count == 0)
			{
				if (node.ID == NodeWJ2LXID)
				{
					return node;
				}
				return null;
			}
			else
			{
				IEnumerator<CBiddingNode> enumerator = node.Children.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CBiddingNode item = enumerator.Current;
					CBiddingNode biddingNodeWJ = GetBiddingNodeWJ(item, NodeWJ2LXID);
					if (biddingNodeWJ != null)
					{
						return biddingNodeWJ;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Same search as the one above, but it matches leaves on ID1 instead of ID.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode GetBiddingNodeWJ1(CBiddingNode node, string NodeWJID)
		{
			if (node.Children == null || node.Children.Count == 0)
			{
				if (node.ID1 == NodeWJID)
				{
					return node;
				}
				return null;
			}
			else
			{
				IEnumerator<CBiddingNode> enumerator = node.Children.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CBiddingNode item = enumerator.Current;
					CBiddingNode biddingNodeWJ = GetBiddingNodeWJ1(item, NodeWJID);
					if (biddingNodeWJ != null)
					{
						return biddingNodeWJ;
					}
				}
				return null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetBiddingNodeWJ(List<CBiddingNode> nodes, List<string> wj_id_list, List<CBiddingNode> wj_List)
		{
			IEnumerator<CBiddingNode> enumerator = nodes.GetEnumerator();
			while (enumerator.MoveNext())
			{
				CBiddingNode node = enumerator.Current;
				if (node.Children == null || node.Children.Count == 0)
				{
					if (!wj_id_list.Contains(node.ID))
					{
						continue;
					}
					wj_List.Add(node);
					wj_id_list.Remove(node.ID);
					if (wj_id_list.Count == 0)
					{
						// Ends only this level's loop. Outer levels keep iterating, but the empty
						// list stops further additions.
						return;
					}
					continue;
				}
				GetBiddingNodeWJ(node.Children, wj_id_list, wj_List);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MergeBiddingNodeWJ(CBiddingNode node_pc, CProjectPart part)
		{
			// Fails without changing anything when no leaf carries the part's file ID. A found
			// leaf must have both a parent and a grandparent.
			CBiddingNode biddingNodeWJ = GetBiddingNodeWJ(node_pc, part.NodeWJ2LXID);
			if (biddingNodeWJ == null)
			{
				return false;
			}
			CBiddingNode parent = biddingNodeWJ.Parent;
			// BaoMCh is indexed in step with BaoID. It needs at least as many comma-separated
			// entries as BaoID.
			string[] array = part.BaoID.Split(',');
			string[] array2 = part.BaoMCh.Split(',');
			for (int i = 0; i < array.Length; i++)
			{
				if (parent.ID.IndexOf(array[i]) == -1)
				{
					parent.ID = parent.ID + ProtectedStrings.Decoder.Get(4486) + array[i];
					parent.Name = parent.Name + ProtectedStrings.Decoder.Get(4486) + array2[i];
				}
			}
			CBiddingNode parent2 = parent.Parent;
			array = part.BiaoID.Split(',');
			array2 = part.BiaoMCh.Split(',');
			for (int i = 0; i < array.Length; i++)
			{
				if (parent2.ID.IndexOf(array[i]) == -1)
				{
					parent2.ID = parent2.ID + ProtectedStrings.Decoder.Get(4486) + array[i];
					parent2.Name = parent2.Name + ProtectedStrings.Decoder.Get(4486) + array2[i];
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private long MakeNodeID(int pc_id, int biao_id, int bao_id, int wj_id)
		{
			// Packs four 16-bit positions into one long: round in bits 48-63, section in 32-47,
			// lot in 16-31, file in 0-15. For example, (1, 2, 3, 4) gives 0x0001000200030004. Each
			// argument must fit in 16 bits, or it spills into the field above it.
			return ((((long)pc_id << 16) + biao_id << 16) + bao_id << 16) + wj_id;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodeWJ(CBiddingNode node_bao, CProjectPart part, long node_id)
		{
			CBiddingNode cBiddingNode = new CBiddingNode()
			{
				ID = part.NodeWJ2LXID,
				Name = part.WenJLX,
				FileType = ProtectedStrings.Decoder.Get(4492),
				SaveStatus = ProtectedStrings.Decoder.Get(4498),
				Level = 4,
				PartType = part.BiaoLX,
				Parent = node_bao,
				IsBaoMB = part.IsBaoMB,
				isInvoice = part.isInvoice,
				baoJiaEndTime = part.baoJiaEndTime
			};
			if (node_bao.Children == null)
			{
				node_bao.Children = new List<CBiddingNode>();
			}
			// The low 16 bits of node_id give the file's insert position. A node_id of -1, or a
			// position past the end, appends instead.
			int num = (node_id >= 0L) ? ((int)(node_id & 65535L)) : (-1);
			if (num >= 0 && num < node_bao.Children.Count)
			{
				node_bao.Children.Insert(num, cBiddingNode);
			}
			else
			{
				node_bao.Children.Add(cBiddingNode);
			}
			return cBiddingNode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodeBao(CBiddingNode node_biao, CProjectPart part, long node_id)
		{
			CBiddingNode cBiddingNode = new CBiddingNode()
			{
				ID = part.BaoID,
				ID_Selected = part.BaoID_Selected,
				Name = part.BaoMCh,
				Name_Selected = part.BaoMCh_Selected,
				FileType = ProtectedStrings.Decoder.Get(4498),
				SaveStatus = ProtectedStrings.Decoder.Get(4498),
				Level = 3,
				Parent = node_biao,
				IsBaoMB = part.IsBaoMB,
				isInvoice = part.isInvoice
			};
			if (node_biao.Children == null)
			{
				node_biao.Children = new List<CBiddingNode>();
			}
			// Bits 16-31 of node_id give the lot's insert position. Out of range appends.
			int num = (node_id >= 0L) ? ((int)(node_id >> 16 & 65535L)) : (-1);
			if (num >= 0 && num < node_biao.Children.Count)
			{
				node_biao.Children.Insert(num, cBiddingNode);
			}
			else
			{
				node_biao.Children.Add(cBiddingNode);
			}
			return AddBiddingNodeWJ(cBiddingNode, part, node_id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodeBiao(CBiddingNode node_pc, CProjectPart part, long node_id)
		{
			CBiddingNode cBiddingNode = new CBiddingNode()
			{
				ID = part.BiaoID,
				ID_Selected = part.BiaoID_Selected,
				Name = part.BiaoMCh,
				Name_Selected = part.BiaoMCh_Selected,
				FileType = ProtectedStrings.Decoder.Get(4498),
				SaveStatus = ProtectedStrings.Decoder.Get(4498),
				Level = 2,
				PartType = part.BiaoLX,
				Parent = node_pc,
				IsBaoMB = part.IsBaoMB,
				isInvoice = part.isInvoice
			};
			if (node_pc.Children == null)
			{
				node_pc.Children = new List<CBiddingNode>();
			}
			// Bits 32-47 of node_id give the section's insert position.
			int num = (node_id >= 0L) ? ((int)(node_id >> 32 & 65535L)) : (-1);
			if (num >= 0 && num < node_pc.Children.Count)
			{
				node_pc.Children.Insert(num, cBiddingNode);
			}
			else
			{
				node_pc.Children.Add(cBiddingNode);
			}
			return AddBiddingNodeBao(cBiddingNode, part, node_id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodePC(List<CBiddingNode> nodes, CProjectPart part, long node_id)
		{
			CBiddingNode cBiddingNode = new CBiddingNode()
			{
				ID = part.NodePCLunCID,
				Name = part.ProjectName,
				FileType = ProtectedStrings.Decoder.Get(4498),
				SaveStatus = ProtectedStrings.Decoder.Get(4498),
				Level = 1,
				CaiGLX = part.CaiGLX,
				IsBaoMB = part.IsBaoMB,
				isInvoice = part.isInvoice,
				Bzwd = part.Bzwd
			};
			// Bits 48-63 give the round's insert position. A negative node_id, including the
			// default -1, always appends.
			int num = (node_id >= 0L) ? ((int)(node_id >> 48 & 65535L)) : (-1);
			if (num >= 0 && num < nodes.Count)
			{
				nodes.Insert(num, cBiddingNode);
			}
			else
			{
				nodes.Add(cBiddingNode);
			}
			return AddBiddingNodeBiao(cBiddingNode, part, node_id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AddBiddingNode(List<CBiddingNode> nodes, CProjectPart part, out CBiddingNode node_wj, long node_id = -1L)
		{
			IEnumerator<CBiddingNode> enumerator2;
			checked
			{
				using (IEnumerator<CBiddingNode> enumerator = nodes.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						CBiddingNode current = enumerator.Current;
						if (current.ID == part.NodePCLunCID)
						{
							enumerator2 = current.Children.GetEnumerator();
							while (enumerator2.MoveNext())
							{
								CBiddingNode current2 = enumerator2.Current;
								if (current2.ID == part.BiaoID)
								{
									// Selected IDs are paired with selected names by index.
									// Merging stops at the shorter list, so surplus IDs are
									// dropped.
									string[] array = part.BiaoID_Selected.Split(',', ';');
									string[] array2 = part.BiaoMCh_Selected.Split(',', ';');
									for (int i = 0; i < array.Length; i++)
									{
										if (i >= array2.Length)
										{
											break;
										}
										// An ID is appended only if it does not already occur as a
										// substring of the existing selection.
										if (current2.ID_Selected.IndexOf(array[i]) == -1)
										{
											current2.ID_Selected = current2.ID_Selected + ProtectedStrings.Decoder.Get(4486) + array[i];
											current2.Name_Selected = current2.Name_Selected + ProtectedStrings.Decoder.Get(4486) + array2[i];
										}
									}
									IEnumerator<CBiddingNode> enumerator3 = current2.Children.GetEnumerator();
									while (enumerator3.MoveNext())
									{
										CBiddingNode current3 = enumerator3.Current;
										if (current3.ID == part.BaoID)
										{
											// At lot level, IDs and names are merged separately,
											// so the two lists may differ in length.
											array = part.BaoID_Selected.Split(',', ';');
											array2 = part.BaoMCh_Selected.Split(',', ';');
											for (int i = 0; i < array.Length; i++)
											{
												if (current3.ID_Selected.IndexOf(array[i]) == -1)
												{
													current3.ID_Selected = current3.ID_Selected + ProtectedStrings.Decoder.Get(4486) + array[i];
												}
											}
											bool flag = false;
											for (int i = 0; i < array2.Length; i++)
											{
												if (!current3.Name_Selected.Contains(array2[i]))
												{
													current3.Name_Selected = current3.Name_Selected + ProtectedStrings.Decoder.Get(4486) + array2[i];
													flag = true;
												}
											}
											// Names are re-sorted only when something was
											// appended, so an unchanged selection keeps its order.
											if (flag)
											{
												current3.Name_Selected = Commons.ProcessAndSortNamesByNumber(current3.Name_Selected);
											}
											using (IEnumerator<CBiddingNode> enumerator4 = current3.Children.GetEnumerator())
											{
												while (enumerator4.MoveNext())
												{
													CBiddingNode current4 = enumerator4.Current;
													if (current4.ID == part.NodeWJ2LXID)
													{
														node_wj = current4;
														return false;
													}
												}
											}
											node_wj = AddBiddingNodeWJ(current3, part, node_id);
											return true;
										}
									}
									node_wj = AddBiddingNodeBao(current2, part, node_id);
									return true;
								}
							}
							node_wj = AddBiddingNodeBiao(current, part, node_id);
							return true;
						}
					}
				}
				node_wj = AddBiddingNodePC(nodes, part, node_id);
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetFileContent(List<CBiddingNode> biddingNodes, Dictionary<string, List<CFileContent>> fileContentDic)
		{
			checked
			{
				if (biddingNodes != null && biddingNodes.Count > 0)
				{
					IEnumerator<CBiddingNode> enumerator = biddingNodes.GetEnumerator();
					while (enumerator.MoveNext())
					{
						CBiddingNode current = enumerator.Current;
						List<CFileContent> value;
						// Once a node matches on ID1, its subtree is not searched.
						if (current.ID1 != null && fileContentDic.TryGetValue(current.ID1, out value))
						{
							current.FileContents = value;
						}
						else
						{
							SetFileContent(current.Children, fileContentDic);
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetHeTFaPXX(List<CBiddingNode> biddingNodes, HeTFaPXX het)
		{
			if (biddingNodes != null && biddingNodes.Count > 0)
			{
				IEnumerator<CBiddingNode> enumerator = biddingNodes.GetEnumerator();
				checked
				{
					while (enumerator.MoveNext())
					{
						CBiddingNode current = enumerator.Current;
						// Nodes that hold invoice lists are not descended into. Only nodes without
						// FaPXXs are recursed. Every entry with the same Guid is overwritten.
						if (current.FaPXXs != null)
						{
							IEnumerator<HeTFaPXX> enumerator2 = current.FaPXXs.GetEnumerator();
							while (enumerator2.MoveNext())
							{
								HeTFaPXX current2 = enumerator2.Current;
								if (current2.Guid == het.Guid)
								{
									current2.FaPJE = het.FaPJE;
									current2.XuH = het.XuH;
									current2.HetName = het.HetName;
									current2.GongYSh = het.GongYSh;
									current2.JiaF = het.JiaF;
									current2.YiF = het.YiF;
									current2.BiaoDw = het.BiaoDw;
									current2.HetQdrq = het.HetQdrq;
									current2.FaPDM = het.FaPDM;
									current2.FaPHM = het.FaPHM;
									current2.KaiPRQ = het.KaiPRQ;
									current2.FaPJE = het.FaPJE;
									current2.XiaoYM = het.XiaoYM;
									current2.ChouXID = het.ChouXID;
									current2.Title = het.Title;
									current2.Type = het.Type;
								}
							}
						}
						else
						{
							SetHeTFaPXX(current.Children, het);
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFileAllName(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode, ref string parentIDSelected)
		{
			if (biddingNodes != null && checked(biddingNodes.Count > 0))
			{
				IEnumerator<CBiddingNode> enumerator = biddingNodes.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CBiddingNode current = enumerator.Current;
					if (current.ID == biddingNode.ID)
					{
						if (current.Parent != null)
						{
							// Set only when the match has a parent. Otherwise the caller's value
							// is left as passed in.
							parentIDSelected = current.Parent.ID_Selected;
						}
						return string.IsNullOrEmpty(current.Name_Selected) ? current.Name : current.Name_Selected;
					}
					string fileAllName = GetFileAllName(current.Children, biddingNode, ref parentIDSelected);
					if (fileAllName != null)
					{
						string text = string.IsNullOrEmpty(current.Name_Selected) ? current.Name : current.Name_Selected;
						text = ((text.Length > 16) ? (text.Substring(0, 16) + ProtectedStrings.Decoder.Get(4504)) : text);
						return text + ProtectedStrings.Decoder.Get(4514) + fileAllName;
					}
				}
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFileAllName(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode)
		{
			if (biddingNodes != null && biddingNodes.Count > 0)
			{
				foreach (CBiddingNode biddingNode2 in biddingNodes)
				{
					if (biddingNode2.ID == biddingNode.ID)
					{
						return string.IsNullOrEmpty(biddingNode2.Name_Selected) ? biddingNode2.Name : biddingNode2.Name_Selected;
					}
					string fileAllName = GetFileAllName(biddingNode2.Children, biddingNode);
					if (fileAllName != null)
					{
						return (string.IsNullOrEmpty(biddingNode2.Name_Selected) ? biddingNode2.Name : biddingNode2.Name_Selected) + ProtectedStrings.Decoder.Get(4514) + fileAllName;
					}
				}
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool DeleteBiddingNode(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode)
		{
			checked
			{
				if (biddingNodes != null && biddingNodes.Count > 0)
				{
					// Iterates backwards so that RemoveAt does not shift entries still to be
					// visited.
					for (int i = biddingNodes.Count - 1; i >= 0; i += -1)
					{
						CBiddingNode node = biddingNodes[i];
						if (node.ID == biddingNode.ID)
						{
							// A lot that still holds file nodes also updates the section's
							// selection. Level 3 nodes must have a non-null Children list.
							if (node.Level == 3 && node.Children.Any((CBiddingNode a) => a.Level == 4))
							{
								CBiddingNode cBiddingNode = node.Parent?.Level == 2 ? node.Parent : null;
								List<CBiddingNode> list = (from a in biddingNodes
								where a.Level == 3 && a.ID != node.ID
								select a).ToList();
								// When this lot has no level-3 sibling left, the whole sibling
								// list is emptied rather than only this entry.
								if (!list.Any<CBiddingNode>())
								{
									biddingNodes.Clear();
									string text = ProtectedStrings.Decoder.Get(4522) + node.Name + ProtectedStrings.Decoder.Get(4552) + node.ID + ProtectedStrings.Decoder.Get(4558);
									AddTask(false, EMessageType.FileDeleteRequest, text);
									gPublic.gLog.WriteLog(ELogType.ModifyNode, text, ProtectedStrings.Decoder.Get(4610));
								}
								else
								{
									string text2 = ProtectedStrings.Decoder.Get(4522) + node.Name + ProtectedStrings.Decoder.Get(4552) + node.ID + ProtectedStrings.Decoder.Get(4656);
									AddTask(false, EMessageType.FileDeleteRequest, text2);
									gPublic.gLog.WriteLog(ELogType.ModifyNode, text2, ProtectedStrings.Decoder.Get(4610));
									// With no level-2 parent, the selection update and
									// its log entry are skipped.
									if (cBiddingNode != null)
									{
										cBiddingNode.ID_Selected = string.Join(ProtectedStrings.Decoder.Get(4486), from n in list
										select n.ID);
										cBiddingNode.Name_Selected = string.Join(ProtectedStrings.Decoder.Get(4486), from n in list
										select n.Name);
										string text3 = ProtectedStrings.Decoder.Get(4666) + cBiddingNode.Name_Selected + ProtectedStrings.Decoder.Get(4552) + cBiddingNode.ID_Selected + ProtectedStrings.Decoder.Get(4656);
										AddTask(false, EMessageType.FileDeleteRequest, text3);
										gPublic.gLog.WriteLog(ELogType.ModifyNode, text3, ProtectedStrings.Decoder.Get(4610));
									}
									biddingNodes.RemoveAt(i);
								}
							}
							else
							{
								biddingNodes.RemoveAt(i);
								string text4 = ProtectedStrings.Decoder.Get(4522) + node.Name + ProtectedStrings.Decoder.Get(4552) + node.ID + ProtectedStrings.Decoder.Get(4656);
								AddTask(false, EMessageType.FileDeleteRequest, text4);
								gPublic.gLog.WriteLog(ELogType.ModifyNode, text4, ProtectedStrings.Decoder.Get(4610));
							}
							// Climbs to the level-1 ancestor, or to the topmost node reached, at
							// most Level steps. That node's children are then re-evaluated after
							// the removal.
							CBiddingNode parent = node;
							for (int num = 0; num < node.Level; num++)
							{
								if (parent.Parent == null)
								{
									break;
								}
								parent = parent.Parent;
								if (parent.Level == 1)
								{
									break;
								}
							}
							CBiddingNode biddingNodeYouXSXB = GetBiddingNodeYouXSXB(parent.Children);
							if (biddingNodeYouXSXB != null)
							{
								UpdBiddingNodeYouXSXB(parent.Children, biddingNodeYouXSXB);
							}
							return true;
						}
						// If the deletion emptied this node's children, this node is removed too.
						// This cascades upward through now-empty containers.
						if (DeleteBiddingNode(node.Children, biddingNode))
						{
							if (node.Children.Count == 0)
							{
								if (biddingNodes.Count > i)
								{
									biddingNodes.RemoveAt(i);
								}
								else
								{
									biddingNodes.Clear();
								}
							}
							return true;
						}
					}
				}
				return false;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetBiddingNodesList(List<CBiddingNode> nodes)
		{
			foreach (CBiddingNode cBiddingNode in nodes)
			{
				if (cBiddingNode != null)
				{
					// Top-level nodes get this fixed default as their ParentId.
					string text = ProtectedStrings.Decoder.Get(4498);
					if (cBiddingNode.Parent != null)
					{
						text = cBiddingNode.Parent.ID;
					}
					var level = cBiddingNode.Level;
					// Ancestor IDs are also written back onto the tree node. Where the parent
					// chain is shorter than Level implies, the node's own ID stands in. For levels
					// outside 1-4, the existing values are copied unchanged.
					if (level == 1)
					{
						cBiddingNode.PiCId = cBiddingNode.ID;
					}
					else if (level == 2)
					{
						cBiddingNode.PiCId = cBiddingNode.Parent?.ID ?? cBiddingNode.ID;
						cBiddingNode.FBiaoId = cBiddingNode.ID;
					}
					else if (level == 3)
					{
						cBiddingNode.PiCId = cBiddingNode.Parent?.Parent?.ID ?? cBiddingNode.ID;
						cBiddingNode.FBiaoId = cBiddingNode.Parent?.ID ?? cBiddingNode.ID;
						cBiddingNode.FBaoId = cBiddingNode.ID;
					}
					else if (level == 4)
					{
						cBiddingNode.PiCId = cBiddingNode.Parent?.Parent?.Parent?.ID ?? cBiddingNode.ID;
						cBiddingNode.FBiaoId = cBiddingNode.Parent?.Parent?.ID ?? cBiddingNode.ID;
						cBiddingNode.FBaoId = cBiddingNode.Parent?.ID ?? cBiddingNode.ID;
						cBiddingNode.WenJId = cBiddingNode.ID;
					}
					CBiddingNode item = new CBiddingNode
					{
						ParentId = text,
						PiCId = cBiddingNode.PiCId,
						FBiaoId = cBiddingNode.FBiaoId,
						FBaoId = cBiddingNode.FBaoId,
						WenJId = cBiddingNode.WenJId,
						ID = cBiddingNode.ID,
						ID_Selected = cBiddingNode.ID_Selected,
						Name = cBiddingNode.Name,
						Name_Selected = cBiddingNode.Name_Selected,
						FileType = cBiddingNode.FileType,
						SaveStatus = cBiddingNode.SaveStatus,
						IsUpload = cBiddingNode.IsUpload,
						Level = cBiddingNode.Level,
						CaiGLX = cBiddingNode.CaiGLX,
						IsBaoMB = cBiddingNode.IsBaoMB,
						FaPXXs = cBiddingNode.FaPXXs,
						isInvoice = cBiddingNode.isInvoice,
						FileContents = cBiddingNode.FileContents,
						PartType = cBiddingNode.PartType,
						Bzwd = cBiddingNode.Bzwd
					};
					_biddingNodesList.Add(item);
					if (cBiddingNode.Children != null && cBiddingNode.Children.Any<CBiddingNode>())
					{
						GetBiddingNodesList(cBiddingNode.Children);
					}
				}
			}
		}
	}
}
