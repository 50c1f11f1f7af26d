/*
 * Maintains a four-level tree of CBiddingNode objects held in lists: level 1 nodes come from a
 * part's NodePCLunCID, level 2 from BiaoID, level 3 from BaoID and level 4 leaves from
 * NodeWJ2LXID. AddBiddingNode walks down by those IDs and merges selection IDs and names into
 * nodes that already exist. At the first level with no match it hands off to the
 * AddBiddingNodePC/Biao/Bao/WJ chain, where each builder creates its node and calls the next one
 * down. A packed 64-bit node_id from MakeNodeID can carry an insertion index for every level.
 * Other methods search leaves by ID or ID1, attach file contents and invoice records, build
 * display paths, delete nodes while pruning emptied ancestors, and flatten the tree into
 * _biddingNodesList.
 */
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
		/// Depth-first search that compares ID only on nodes with no children, so a level-2 or
		/// level-3 node whose ID equals id is never returned. The first matching leaf in child
		/// order wins, and null means no leaf matched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode GetBiddingNodeWJ(CBiddingNode node, string id)
		{
			if (node.Children == null || node.Children.Count == 0)
			{
				if (node.ID == id)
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
					CBiddingNode child = enumerator.Current;
					CBiddingNode biddingNodeWJ = GetBiddingNodeWJ(child, id);
					if (biddingNodeWJ != null)
					{
						return biddingNodeWJ;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Same leaf-only depth-first search as GetBiddingNodeWJ, but matches on ID1 instead of ID.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode GetBiddingNodeWJ1(CBiddingNode node, string id1)
		{
			if (node.Children == null || node.Children.Count == 0)
			{
				if (node.ID1 == id1)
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
					CBiddingNode child = enumerator.Current;
					CBiddingNode biddingNodeWJ = GetBiddingNodeWJ1(child, id1);
					if (biddingNodeWJ != null)
					{
						return biddingNodeWJ;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Adds, in tree order, every leaf whose ID is in wj_id_list to wj_List, and removes each
		/// found ID from wj_id_list. The caller's list therefore shrinks and ends up holding only
		/// the IDs that were not found. Remove drops one occurrence, so an ID listed twice can be
		/// matched by two leaves.
		/// </summary>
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
					// Returning here ends only the current level. Enclosing calls keep iterating,
					// but with the list empty Contains fails and nothing more is added.
					if (wj_id_list.Count == 0)
					{
						return;
					}
					continue;
				}
				GetBiddingNodeWJ(node.Children, wj_id_list, wj_List);
			}
		}

		/// <summary>
		/// Finds the part's file leaf under node_pc and widens its two ancestors. Each
		/// comma-separated BaoID not already present is appended, with the BaoMCh entry at the same
		/// position, to the parent's ID and Name; BiaoID and BiaoMCh are handled the same way for
		/// the grandparent. Returns false without changes when no leaf matches. Names are read at
		/// the ID's position, so each name list needs at least as many entries as its ID list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MergeBiddingNodeWJ(CBiddingNode node_pc, CProjectPart part)
		{
			CBiddingNode nodeWJ = GetBiddingNodeWJ(node_pc, part.NodeWJ2LXID);
			if (nodeWJ == null)
			{
				return false;
			}
			CBiddingNode nodeBao = nodeWJ.Parent;
			string[] ids = part.BaoID.Split(',');
			string[] names = part.BaoMCh.Split(',');
			for (int i = 0; i < ids.Length; i++)
			{
				// IndexOf looks for a substring anywhere in the accumulated ID rather than a whole
				// entry, so an id that appears inside one already there is not appended.
				if (nodeBao.ID.IndexOf(ids[i]) == -1)
				{
					nodeBao.ID = nodeBao.ID + ProtectedStrings.Decoder.Get(4486) + ids[i];
					nodeBao.Name = nodeBao.Name + ProtectedStrings.Decoder.Get(4486) + names[i];
				}
			}
			CBiddingNode nodeBiao = nodeBao.Parent;
			ids = part.BiaoID.Split(',');
			names = part.BiaoMCh.Split(',');
			for (int i = 0; i < ids.Length; i++)
			{
				if (nodeBiao.ID.IndexOf(ids[i]) == -1)
				{
					nodeBiao.ID = nodeBiao.ID + ProtectedStrings.Decoder.Get(4486) + ids[i];
					nodeBiao.Name = nodeBiao.Name + ProtectedStrings.Decoder.Get(4486) + names[i];
				}
			}
			return true;
		}

		/// <summary>
		/// Packs four 16-bit indexes into one long, highest first. Because + binds tighter than
		/// &lt;&lt;, the expression shifts pc_id left 16, adds biao_id, shifts 16, adds bao_id,
		/// shifts 16 and adds wj_id. For example, 1, 2, 3, 4 gives 0x0001000200030004. The
		/// AddBiddingNode* builders read each field back with a mask of 65535, so a value above
		/// 65535 spills into the next field up.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private long MakeNodeID(int pc_id, int biao_id, int bao_id, int wj_id)
		{
			return ((((long)pc_id << 16) + biao_id << 16) + bao_id << 16) + wj_id;
		}

		/// <summary>
		/// Creates the level-4 file node from the part and places it under node_bao, creating the
		/// child list if needed. The low 16 bits of node_id pick the insert position. A node_id of
		/// -1, or a position at or beyond the current child count, appends instead. For example,
		/// low bits of 1 insert at index 1 when node_bao already has two or more children.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodeWJ(CBiddingNode node_bao, CProjectPart part, long node_id)
		{
			CBiddingNode nodeWJ = new CBiddingNode()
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
			int index = (node_id >= 0L) ? ((int)(node_id & 65535L)) : (-1);
			if (index >= 0 && index < node_bao.Children.Count)
			{
				node_bao.Children.Insert(index, nodeWJ);
			}
			else
			{
				node_bao.Children.Add(nodeWJ);
			}
			return nodeWJ;
		}

		/// <summary>
		/// Creates the level-3 node from BaoID and BaoMCh and places it under node_biao, using bits
		/// 16 to 31 of node_id as the position with the same append rule. It then creates the file
		/// child and returns that file node, not the new level-3 node.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodeBao(CBiddingNode node_biao, CProjectPart part, long node_id)
		{
			CBiddingNode nodeBao = new CBiddingNode()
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
			int index = (node_id >= 0L) ? ((int)(node_id >> 16 & 65535L)) : (-1);
			if (index >= 0 && index < node_biao.Children.Count)
			{
				node_biao.Children.Insert(index, nodeBao);
			}
			else
			{
				node_biao.Children.Add(nodeBao);
			}
			return AddBiddingNodeWJ(nodeBao, part, node_id);
		}

		/// <summary>
		/// Level-2 counterpart, positioned by bits 32 to 47 of node_id and carrying BiaoLX as
		/// PartType. Returns the file node created two levels down.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodeBiao(CBiddingNode node_pc, CProjectPart part, long node_id)
		{
			CBiddingNode nodeBiao = new CBiddingNode()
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
			int index = (node_id >= 0L) ? ((int)(node_id >> 32 & 65535L)) : (-1);
			if (index >= 0 && index < node_pc.Children.Count)
			{
				node_pc.Children.Insert(index, nodeBiao);
			}
			else
			{
				node_pc.Children.Add(nodeBiao);
			}
			return AddBiddingNodeBao(nodeBiao, part, node_id);
		}

		/// <summary>
		/// Starts a new top-level branch in the root list, positioned by bits 48 to 63 of node_id.
		/// It sets no Parent, so GetBiddingNodesList gives it the default ParentId. A top field of
		/// 32768 or more makes node_id negative, and then every level appends.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CBiddingNode AddBiddingNodePC(List<CBiddingNode> nodes, CProjectPart part, long node_id)
		{
			CBiddingNode nodePC = new CBiddingNode()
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
			int index = (node_id >= 0L) ? ((int)(node_id >> 48 & 65535L)) : (-1);
			if (index >= 0 && index < nodes.Count)
			{
				nodes.Insert(index, nodePC);
			}
			else
			{
				nodes.Add(nodePC);
			}
			return AddBiddingNodeBiao(nodePC, part, node_id);
		}

		/// <summary>
		/// Walks the tree by NodePCLunCID, BiaoID, BaoID and NodeWJ2LXID, comparing whole IDs with
		/// ==. When all four levels match, it returns false with node_wj set to the existing file
		/// node. Otherwise it builds the missing branch from the first unmatched level down and
		/// returns true with node_wj set to the new file node. Matched level-1 to level-3 nodes
		/// must already have a Children list, since it is enumerated without a null check.
		/// </summary>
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
						CBiddingNode nodePC = enumerator.Current;
						if (nodePC.ID == part.NodePCLunCID)
						{
							enumerator2 = nodePC.Children.GetEnumerator();
							while (enumerator2.MoveNext())
							{
								CBiddingNode nodeBiao = enumerator2.Current;
								if (nodeBiao.ID == part.BiaoID)
								{
									// Split accepts both comma and semicolon, but new entries are
									// joined with the separator from Decoder.Get(4486).
									string[] ids = part.BiaoID_Selected.Split(',', ';');
									string[] names = part.BiaoMCh_Selected.Split(',', ';');
									for (int i = 0; i < ids.Length; i++)
									{
										// Pairs stop at the shorter array, so an ID with no
										// matching name is not added.
										if (i >= names.Length)
										{
											break;
										}
										if (nodeBiao.ID_Selected.IndexOf(ids[i]) == -1)
										{
											nodeBiao.ID_Selected = nodeBiao.ID_Selected + ProtectedStrings.Decoder.Get(4486) + ids[i];
											nodeBiao.Name_Selected = nodeBiao.Name_Selected + ProtectedStrings.Decoder.Get(4486) + names[i];
										}
									}
									IEnumerator<CBiddingNode> enumerator3 = nodeBiao.Children.GetEnumerator();
									while (enumerator3.MoveNext())
									{
										CBiddingNode nodeBao = enumerator3.Current;
										if (nodeBao.ID == part.BaoID)
										{
											ids = part.BaoID_Selected.Split(',', ';');
											names = part.BaoMCh_Selected.Split(',', ';');
											// IDs and names are merged independently at this
											// level. IDs are tested against the ID string and
											// names with Contains against the name string, so the
											// two can grow by different counts.
											for (int i = 0; i < ids.Length; i++)
											{
												if (nodeBao.ID_Selected.IndexOf(ids[i]) == -1)
												{
													nodeBao.ID_Selected = nodeBao.ID_Selected + ProtectedStrings.Decoder.Get(4486) + ids[i];
												}
											}
											bool isNameAdded = false;
											for (int i = 0; i < names.Length; i++)
											{
												if (!nodeBao.Name_Selected.Contains(names[i]))
												{
													nodeBao.Name_Selected = nodeBao.Name_Selected + ProtectedStrings.Decoder.Get(4486) + names[i];
													isNameAdded = true;
												}
											}
											// Names are re-sorted only when one was appended;
											// Commons.ProcessAndSortNamesByNumber returns the new
											// Name_Selected string.
											if (isNameAdded)
											{
												nodeBao.Name_Selected = Commons.ProcessAndSortNamesByNumber(nodeBao.Name_Selected);
											}
											using (IEnumerator<CBiddingNode> enumerator4 = nodeBao.Children.GetEnumerator())
											{
												while (enumerator4.MoveNext())
												{
													CBiddingNode nodeWJ = enumerator4.Current;
													if (nodeWJ.ID == part.NodeWJ2LXID)
													{
														node_wj = nodeWJ;
														// The file node already exists, so nothing is
														// created and false is returned. The selection
														// merges above have still been applied.
														return false;
													}
												}
											}
											node_wj = AddBiddingNodeWJ(nodeBao, part, node_id);
											return true;
										}
									}
									// Leaving a loop without a match means that level was missing,
									// so the branch is built from there down. Each builder returns
									// the new file node.
									node_wj = AddBiddingNodeBao(nodeBiao, part, node_id);
									return true;
								}
							}
							node_wj = AddBiddingNodeBiao(nodePC, part, node_id);
							return true;
						}
					}
				}
				node_wj = AddBiddingNodePC(nodes, part, node_id);
				return true;
			}
		}

		/// <summary>
		/// Walks the tree and assigns fileContentDic's list to each node whose ID1 is a key. A
		/// matched node's children are not visited, so only the highest matching node on each
		/// branch receives contents. ID1 is checked for null first because Dictionary.TryGetValue
		/// throws on a null key.
		/// </summary>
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
						CBiddingNode node = enumerator.Current;
						List<CFileContent> value;
						if (node.ID1 != null && fileContentDic.TryGetValue(node.ID1, out value))
						{
							node.FileContents = value;
						}
						else
						{
							SetFileContent(node.Children, fileContentDic);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the fields of het onto every HeTFaPXX entry with the same Guid anywhere in the
		/// tree, without stopping at the first match. A node that has a FaPXXs list ends its
		/// branch: its children are searched only when FaPXXs is null.
		/// </summary>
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
						CBiddingNode node = enumerator.Current;
						if (node.FaPXXs != null)
						{
							IEnumerator<HeTFaPXX> enumerator2 = node.FaPXXs.GetEnumerator();
							while (enumerator2.MoveNext())
							{
								HeTFaPXX faPXX = enumerator2.Current;
								if (faPXX.Guid == het.Guid)
								{
									faPXX.FaPJE = het.FaPJE;
									faPXX.XuH = het.XuH;
									faPXX.HetName = het.HetName;
									faPXX.GongYSh = het.GongYSh;
									faPXX.JiaF = het.JiaF;
									faPXX.YiF = het.YiF;
									faPXX.BiaoDw = het.BiaoDw;
									faPXX.HetQdrq = het.HetQdrq;
									faPXX.FaPDM = het.FaPDM;
									faPXX.FaPHM = het.FaPHM;
									faPXX.KaiPRQ = het.KaiPRQ;
									faPXX.FaPJE = het.FaPJE;
									faPXX.XiaoYM = het.XiaoYM;
									faPXX.ChouXID = het.ChouXID;
									faPXX.Title = het.Title;
									faPXX.Type = het.Type;
								}
							}
						}
						else
						{
							SetHeTFaPXX(node.Children, het);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the display path from a root down to the node whose ID equals biddingNode.ID,
		/// joining names with the separator from Decoder.Get(4514). Name_Selected is used instead
		/// of Name when it is non-empty. An ancestor name longer than 16 characters is cut to its
		/// first 16 and followed by the text from Decoder.Get(4504); the target's own name is kept
		/// whole. For names A, B and target C, the result is A, separator, B, separator, C. Returns
		/// null when nothing matches. parentIDSelected receives the matched node's parent's
		/// ID_Selected and is otherwise left unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFileAllName(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode, ref string parentIDSelected)
		{
			if (biddingNodes != null && checked(biddingNodes.Count > 0))
			{
				IEnumerator<CBiddingNode> enumerator = biddingNodes.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CBiddingNode node = enumerator.Current;
					if (node.ID == biddingNode.ID)
					{
						if (node.Parent != null)
						{
							parentIDSelected = node.Parent.ID_Selected;
						}
						return string.IsNullOrEmpty(node.Name_Selected) ? node.Name : node.Name_Selected;
					}
					// The first subtree that contains a match supplies the path, and this node's
					// name is prefixed on the way back up.
					string fileAllName = GetFileAllName(node.Children, biddingNode, ref parentIDSelected);
					if (fileAllName != null)
					{
						string name = string.IsNullOrEmpty(node.Name_Selected) ? node.Name : node.Name_Selected;
						name = ((name.Length > 16) ? (name.Substring(0, 16) + ProtectedStrings.Decoder.Get(4504)) : name);
						return name + ProtectedStrings.Decoder.Get(4514) + fileAllName;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search and path as the overload above, but no name is truncated and no parent
		/// selection is reported.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFileAllName(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode)
		{
			if (biddingNodes != null && biddingNodes.Count > 0)
			{
				foreach (CBiddingNode node in biddingNodes)
				{
					if (node.ID == biddingNode.ID)
					{
						return string.IsNullOrEmpty(node.Name_Selected) ? node.Name : node.Name_Selected;
					}
					string fileAllName = GetFileAllName(node.Children, biddingNode);
					if (fileAllName != null)
					{
						return (string.IsNullOrEmpty(node.Name_Selected) ? node.Name : node.Name_Selected) + ProtectedStrings.Decoder.Get(4514) + fileAllName;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Removes the first node found in this recursive search whose ID equals biddingNode.ID,
		/// and returns true when one was removed. Each removal path sends an
		/// EMessageType.FileDeleteRequest task through AddTask and writes an ELogType.ModifyNode
		/// log entry. After a removal at any depth, an ancestor whose child list has become empty
		/// is removed as well, so emptied branches are pruned up toward the root list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool DeleteBiddingNode(List<CBiddingNode> biddingNodes, CBiddingNode biddingNode)
		{
			checked
			{
				if (biddingNodes != null && biddingNodes.Count > 0)
				{
					// Iterating backward means RemoveAt(i) cannot shift an entry that has not been
					// visited yet.
					for (int i = biddingNodes.Count - 1; i >= 0; i--)
					{
						CBiddingNode node = biddingNodes[i];
						if (node.ID == biddingNode.ID)
						{
							// A level-3 node that holds file nodes also changes its level-2
							// parent's selection, so it takes the longer path; any other match is
							// removed directly.
							if (node.Level == 3 && node.Children.Any((CBiddingNode a) => a.Level == 4))
							{
								CBiddingNode nodeBiao = node.Parent?.Level == 2 ? node.Parent : null;
								List<CBiddingNode> otherBaoNodes = (from a in biddingNodes
								where a.Level == 3 && a.ID != node.ID
								select a).ToList();
								// With no other level-3 sibling, the whole sibling list is
								// cleared, which removes the node itself. This path logs with the
								// text from Decoder.Get(4558) rather than Decoder.Get(4656).
								if (!otherBaoNodes.Any<CBiddingNode>())
								{
									biddingNodes.Clear();
									string message = ProtectedStrings.Decoder.Get(4522) + node.Name + ProtectedStrings.Decoder.Get(4552) + node.ID + ProtectedStrings.Decoder.Get(4558);
									AddTask(false, EMessageType.FileDeleteRequest, message);
									gPublic.gLog.WriteLog(ELogType.ModifyNode, message, ProtectedStrings.Decoder.Get(4610));
								}
								else
								{
									string message = ProtectedStrings.Decoder.Get(4522) + node.Name + ProtectedStrings.Decoder.Get(4552) + node.ID + ProtectedStrings.Decoder.Get(4656);
									AddTask(false, EMessageType.FileDeleteRequest, message);
									gPublic.gLog.WriteLog(ELogType.ModifyNode, message, ProtectedStrings.Decoder.Get(4610));
									// With no level-2 parent, the selection update and
									// its log entry are skipped.
									if (nodeBiao != null)
									{
										// The parent's selection is rebuilt from the remaining
										// level-3 siblings and replaces any earlier value. For
										// example, siblings X and Y leave ID_Selected as X,
										// separator, Y.
										nodeBiao.ID_Selected = string.Join(ProtectedStrings.Decoder.Get(4486), from n in otherBaoNodes
										select n.ID);
										nodeBiao.Name_Selected = string.Join(ProtectedStrings.Decoder.Get(4486), from n in otherBaoNodes
										select n.Name);
										string selectionMessage = ProtectedStrings.Decoder.Get(4666) + nodeBiao.Name_Selected + ProtectedStrings.Decoder.Get(4552) + nodeBiao.ID_Selected + ProtectedStrings.Decoder.Get(4656);
										AddTask(false, EMessageType.FileDeleteRequest, selectionMessage);
										gPublic.gLog.WriteLog(ELogType.ModifyNode, selectionMessage, ProtectedStrings.Decoder.Get(4610));
									}
									biddingNodes.RemoveAt(i);
								}
							}
							else
							{
								biddingNodes.RemoveAt(i);
								string message = ProtectedStrings.Decoder.Get(4522) + node.Name + ProtectedStrings.Decoder.Get(4552) + node.ID + ProtectedStrings.Decoder.Get(4656);
								AddTask(false, EMessageType.FileDeleteRequest, message);
								gPublic.gLog.WriteLog(ELogType.ModifyNode, message, ProtectedStrings.Decoder.Get(4610));
							}
							// Climbs at most Level steps toward the level-1 ancestor; for a
							// level-1 match, parent stays the removed node itself. That node's
							// children go to GetBiddingNodeYouXSXB, and a non-null result goes to
							// UpdBiddingNodeYouXSXB.
							CBiddingNode parent = node;
							for (int step = 0; step < node.Level; step++)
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
						if (DeleteBiddingNode(node.Children, biddingNode))
						{
							// This node lost its last child to the recursive delete, so it is
							// removed too. Returning true makes the caller apply the same check
							// one level up.
							if (node.Children.Count == 0)
							{
								// Guards RemoveAt(i): when the count is no longer above i, the
								// list is cleared instead.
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

		/// <summary>
		/// Flattens the tree in pre-order, each node before its children, appending a copy of each
		/// to _biddingNodesList. The list is not cleared here, so repeated calls accumulate. Before
		/// copying, it fills the source node's PiCId, FBiaoId, FBaoId and WenJId from its own ID
		/// and its ancestors according to Level. The copies carry no Parent or Children; the
		/// parent's ID is stored in ParentId instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetBiddingNodesList(List<CBiddingNode> nodes)
		{
			foreach (CBiddingNode node in nodes)
			{
				if (node != null)
				{
					// Root nodes, which have no Parent, get the text from Decoder.Get(4498) as
					// ParentId.
					string parentId = ProtectedStrings.Decoder.Get(4498);
					if (node.Parent != null)
					{
						parentId = node.Parent.ID;
					}
					// Nodes at a level other than 1 to 4 keep whatever PiCId, FBiaoId, FBaoId and
					// WenJId they already had.
					var level = node.Level;
					if (level == 1)
					{
						node.PiCId = node.ID;
					}
					else if (level == 2)
					{
						// Each missing ancestor falls back to the node's own ID, so a level-2 node
						// with no Parent gets its own ID as PiCId.
						node.PiCId = node.Parent?.ID ?? node.ID;
						node.FBiaoId = node.ID;
					}
					else if (level == 3)
					{
						node.PiCId = node.Parent?.Parent?.ID ?? node.ID;
						node.FBiaoId = node.Parent?.ID ?? node.ID;
						node.FBaoId = node.ID;
					}
					else if (level == 4)
					{
						node.PiCId = node.Parent?.Parent?.Parent?.ID ?? node.ID;
						node.FBiaoId = node.Parent?.Parent?.ID ?? node.ID;
						node.FBaoId = node.Parent?.ID ?? node.ID;
						node.WenJId = node.ID;
					}
					CBiddingNode listNode = new CBiddingNode
					{
						ParentId = parentId,
						PiCId = node.PiCId,
						FBiaoId = node.FBiaoId,
						FBaoId = node.FBaoId,
						WenJId = node.WenJId,
						ID = node.ID,
						ID_Selected = node.ID_Selected,
						Name = node.Name,
						Name_Selected = node.Name_Selected,
						FileType = node.FileType,
						SaveStatus = node.SaveStatus,
						IsUpload = node.IsUpload,
						Level = node.Level,
						CaiGLX = node.CaiGLX,
						IsBaoMB = node.IsBaoMB,
						FaPXXs = node.FaPXXs,
						isInvoice = node.isInvoice,
						FileContents = node.FileContents,
						PartType = node.PartType,
						Bzwd = node.Bzwd
					};
					_biddingNodesList.Add(listNode);
					if (node.Children != null && node.Children.Any<CBiddingNode>())
					{
						GetBiddingNodesList(node.Children);
					}
				}
			}
		}
	}
}
