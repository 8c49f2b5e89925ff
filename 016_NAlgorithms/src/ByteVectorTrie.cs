/*
 * Stores byte sequences as a compressed trie: each node holds a slice of a byte array, and the
 * slices on the path from the root spell a key. InsertBytes binary-searches a node's sorted
 * children with a shared static comparer. While it compares, the comparer records on each existing
 * child how many leading bytes it shares with the key. The neighbours of the miss then decide
 * whether to add a leaf, descend into a child, or split a child at the shared prefix.
 * WriteAllBranches and Traverse walk the tree depth-first and pass user data to callbacks chosen
 * by a completeness predicate.
 */
namespace NAlgorithms
{
	using System;
	using System.Collections.Generic;
	using NExtensions;
	using System.Linq;
	using System.IO;
	using System.Diagnostics;

	public class ByteVectorTrie<TUserData> where TUserData : new()
	{
		/// <summary>
		/// The root carries no bytes, so every stored key begins in one of its children.
		/// </summary>
		public ByteVectorTrie<TUserData>.Node Roots {get{return mRoots;}}
		private readonly ByteVectorTrie<TUserData>.Node mRoots = new ByteVectorTrie<TUserData>.Node();
		public class Node
		{
			/// <summary>
			/// A node's key bytes are mData[mDataStart .. mDataStart+mDataLength). A split shortens
			/// mDataLength in place and leaves the array and start unchanged.
			/// </summary>
			internal byte[] mData;
			internal int mDataStart;
			internal int mDataLength;
			// valid only after a failed binary search which terminates immediately in an Insert call:
			internal int CommonPrefixLength;

			#region public Node(), Node(byte[])
			public Node() {}	// valid for root
			/// <summary>
			/// With copy false the node shares the caller's array, so later changes to that array
			/// change the key.
			/// </summary>
			public Node(byte[] data, int start, int length, bool copy)
			{
				if(copy)
				{
					mData = new byte[length];
					Array.Copy(data,start,mData,0,length);
					mDataStart = 0;
					mDataLength = length;
				}
				else
				{
					mData = data;
					mDataStart = start;
					mDataLength = length;
				}
			}
			#endregion public Node(), Node(byte[])
			public TUserData UserData {get{return mUserData;}}
			/// <summary>
			/// Kept in comparer order so InsertBytes can binary-search it.
			/// </summary>
			private List<ByteVectorTrie<TUserData>.Node> mSubNodes = new List<ByteVectorTrie<TUserData>.Node>();
			private TUserData mUserData = new TUserData();

			public void WriteAllBranches(Predicate<TUserData> isComplete, Action<TUserData,Stream> action)
			{
				using(var ms = new MemoryStream())
					writeAllBranches(ms,isComplete,action);
			}
			private void writeAllBranches(MemoryStream ms, Predicate<TUserData> isComplete, Action<TUserData,Stream> action)
			{
				if(mData!=null)
				{
					ms.Write(mData,mDataStart,mDataLength);
					if(isComplete(this.UserData))
					{
						// Truncating drops bytes left by a longer sibling branch written earlier,
						// so the stream holds exactly the bytes from the root to this node when
						// action runs.
						ms.SetLength(ms.Position);
						action(this.UserData,ms);
					}
				}
				for(int i=0;i<mSubNodes.Count;++i)
				{
					var pos = ms.Position;
					mSubNodes[i].writeAllBranches(ms,isComplete,action);
					// Rewinding lets each sibling overwrite from the same prefix instead of
					// appending after the previous branch.
					ms.Position = pos;
				}
			}
			/// <summary>
			/// Visits children pre-order; the node it is called on is never passed to action.
			/// </summary>
			public void Traverse(Predicate<TUserData> isComplete, Action<TUserData> action)
			{
				for(int i=0;i<mSubNodes.Count;++i)
				{
					if(isComplete(mSubNodes[i].UserData))
						action(mSubNodes[i].UserData);
					mSubNodes[i].Traverse(isComplete,action);
				}
			}

			#region Conditional Verify
			/// <summary>
			/// Compiled away outside DEBUG builds; throws if two children of this node begin with
			/// the same byte.
			/// </summary>
			[Conditional("DEBUG")]
			public void Verify()
			{
				for(int i=0;i<mSubNodes.Count;++i)
				{
					if(mSubNodes[i].mDataLength>0)
					{
						var b = mSubNodes[i].mData[0];
						for(int j=0;j<mSubNodes.Count;++j)
						{
							if(i!=j && mSubNodes[j].mDataLength>0 && mSubNodes[j].mData[mSubNodes[j].mDataStart]==b)
								throw new Exception("Siblings may not have common prefixes");
						}
					}
				}
			}
			#endregion Conditional Verify

			#region Insert Operations
			/// <summary>
			/// One instance is shared by every node of this closed generic type, and MatchNode is
			/// reset on each InsertBytes call.
			/// </summary>
			static readonly NodeComparer sNodeComparer = new NodeComparer();
			private class NodeComparer : IComparer<Node>
			{
				public Node MatchNode;

				/// <summary>
				/// Orders lexicographically, and a key that is a prefix of another sorts first,
				/// e.g. "ab" &lt; "abc" &lt; "abd".
				/// </summary>
				int IComparer<Node>.Compare(Node a, Node b)
				{
					int nCompareLength = Math.Min(a.mDataLength,b.mDataLength);
					int nCommonPrefixLength = 0;
					int nCompareResult = 0;
					for(int i=0;i<nCompareLength && nCompareResult==0;++i)
					{
						int dataA = a.mData[a.mDataStart+i];
						int dataB = b.mData[b.mDataStart+i];
						if(dataA<dataB)
							nCompareResult = -1;
						else if(dataA>dataB)
							nCompareResult = 1;
						else
							++nCommonPrefixLength;
					}
					// The prefix count goes on the existing child, not the probe, so InsertBytes
					// can read it from the neighbours after the search.
					if(a!=MatchNode)
						a.CommonPrefixLength = nCommonPrefixLength;
					else if(b!=MatchNode)
						b.CommonPrefixLength = nCommonPrefixLength;
					if(nCompareResult!=0)
						return nCompareResult;
					if(a.mDataLength<b.mDataLength)
						return -1;
					if(a.mDataLength>b.mDataLength)
						return 1;
					return 0;
				}
			}


			public Node InsertBytes(byte[] data, int start, int length)
			{
				// The key bytes are copied, so the caller may reuse its buffer; on an exact match
				// this copy is discarded.
				sNodeComparer.MatchNode = new Node(data,start,length,true);
				int nIndex = mSubNodes.BinarySearch(sNodeComparer.MatchNode,sNodeComparer);
				if(nIndex>=0)
					return mSubNodes[nIndex];
				// The child at nIndex would follow the key and the child at nIndex-1 would precede
				// it.
				nIndex = ~nIndex;
				int nCommonPrefixLengthInsertedBefore = nIndex<mSubNodes.Count ? mSubNodes[nIndex].CommonPrefixLength : 0;
				int nCommonPrefixLengthInsertedAfter = nIndex>0 ? mSubNodes[nIndex-1].CommonPrefixLength : 0;
				if(nCommonPrefixLengthInsertedBefore==0 && nCommonPrefixLengthInsertedAfter==0)
				{
					mSubNodes.Insert(nIndex,sNodeComparer.MatchNode);
					return sNodeComparer.MatchNode;
				}
				if(nCommonPrefixLengthInsertedBefore>0)
				{
					int nCommonPrefixedLength = mSubNodes[nIndex].mDataLength;
					if(nCommonPrefixLengthInsertedBefore<nCommonPrefixedLength)
						return mSubNodes[nIndex].splitAfterCommonPrefix(sNodeComparer.MatchNode,nCommonPrefixLengthInsertedBefore,true);
					throw new Exception();
				}
				else if(nCommonPrefixLengthInsertedAfter>0)
				{
					int nCommonPrefixedLength = mSubNodes[nIndex-1].mDataLength;
					// E.g. child "ab", key "abc": the shared prefix of 2 equals the child's
					// length, so "c" is inserted below "ab".
					if(nCommonPrefixLengthInsertedAfter==nCommonPrefixedLength)
						return mSubNodes[nIndex-1].InsertBytes(data,start+nCommonPrefixLengthInsertedAfter,length-nCommonPrefixLengthInsertedAfter);
					// E.g. child "abc", key "abd": shared 2 < 3, so the child becomes "ab" with
					// children "c" and "d", and "d" is returned.
					if(nCommonPrefixLengthInsertedAfter<nCommonPrefixedLength)
						return mSubNodes[nIndex-1].splitAfterCommonPrefix(sNodeComparer.MatchNode,nCommonPrefixLengthInsertedAfter,false);
					throw new Exception();
				}
				throw new Exception("Siblings may not have common prefixes");
			}
			Node insertAfterCommonPrefix(Node commonPrefixed, int nCommonPrefixLength)
			{
				return new Node(commonPrefixed.mData,commonPrefixed.mDataStart+nCommonPrefixLength
					,commonPrefixed.mDataLength-nCommonPrefixLength,true);
			}
			Node splitAfterCommonPrefix(Node commonPrefixed, int nCommonPrefixLength, bool bReturnedNodeFirst)
			{
				// The tail of this node takes its children and user data one level down, and this
				// node becomes the bare prefix with fresh user data.
				var commonPrefixedAfter = insertAfterCommonPrefix(this,nCommonPrefixLength);
				commonPrefixedAfter.mSubNodes.AddRange(mSubNodes);
				commonPrefixedAfter.mUserData = mUserData;
				mUserData = new TUserData();
				var newlyAdded = insertAfterCommonPrefix(commonPrefixed,nCommonPrefixLength);
				mSubNodes.Clear();
				// E.g. child "abc", key "ab": nothing of the key remains, so this node, now "ab"
				// with the single child "c", is the key's node.
				if(newlyAdded.mDataLength==0)
				{
					mSubNodes.Add(commonPrefixedAfter);
					mDataLength = nCommonPrefixLength;
					return this;
				}
				// True when the key sorted before this child, which keeps the two new children in
				// comparer order.
				if(bReturnedNodeFirst)
				{
					mSubNodes.Add(newlyAdded);
					mSubNodes.Add(commonPrefixedAfter);
				}
				else
				{
					mSubNodes.Add(commonPrefixedAfter);
					mSubNodes.Add(newlyAdded);
				}
				mDataLength = nCommonPrefixLength;
				return newlyAdded; //return either first or last inserted node.
			}
			#endregion Insert Operations
		}//class Node
	}//class ByteVectorTrie
}//namespace NAlgorithms
