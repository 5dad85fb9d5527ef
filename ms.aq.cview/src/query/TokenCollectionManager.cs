/*
 * Groups and edits token collections for axis selections. CreateHierarchyMap flattens a
 * SelectionSets into a Hashtable of ArrayLists keyed by hierarchy ID. ExpandCollection adds a
 * token after dropping one from the same hierarchy if that hierarchy is DEEP. ShrinkCollection
 * removes one token or clears the axis.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using ms.aq.cview.util;


namespace ms.aq.cview.query {
	
	public abstract class TokenCollectionManager
	{		
		public static Hashtable CreateHierarchyMap(ref SelectionSets ss) {
			Hashtable rst;
			StringCollection sc = ss.GetAllTokens();
			CollapseHierarchies(ref sc, out rst);
			return rst;
		}
		
		public static string GetHierarchyUID(string uid) {
			return uid;
		}

		private static void CollapseHierarchies(ref StringCollection sc, out Hashtable rst) {
			string HUID = null;
			rst = new Hashtable();
			foreach(string s in sc) {
				string[] parts= s.Split(':');
				ArrayList al = null;
				// GetHierarchyUID returns the token unchanged, so each distinct token gets its own
				// list and duplicates share one list.
				HUID = GetHierarchyUID(s);
				if(!rst.ContainsKey(HUID)) {
					rst[HUID]= new ArrayList();
				}
				al = (ArrayList) rst[HUID];
				al.Add(s);
				rst[HUID]= al;
			}
		}

		public static string DerangeToken(string s) {
			return  s.Split(':')[0];
		}

		// Collection contains hierarchy for the pairing :H.L
		// Ignoring the subsequent post-orderings 
		private static string CollectionContainsHierarchy(string token, StringCollection sc) {
			try {
			StringCollection ss =  common.UID2Tokens(token);
			// Matches by substring on the first two parts joined with a dot, so any token
			// containing that text counts.
			string uid = ss[0]+"."+ss[1];
			foreach( string s in sc) {
				if(s.IndexOf(uid)>-1) { 
					return s;
				}
			}
			} catch {
				// Any failure, such as fewer than two parts, is rethrown with only the token as
				// its message.
				throw new Exception(token);
			}
			return null;
		}

		private static void ExpandCollection(table_cube_interface tci,string token, ref StringCollection sc) {
			MaybeRemove(tci, token, ref sc);
			sc.Add(token);
		}

		private static void MaybeRemove(table_cube_interface tci,string token, ref StringCollection sc) {
			string existingToken = CollectionContainsHierarchy(token,sc);
			if(existingToken == null) {
				return;
			}
			VHierarchy vh = tci.GetHierarchy(existingToken);
			if(vh.Type == VHType.DEEP) {
				sc.Remove(existingToken);
			}
		}

		private static void ShrinkCollection(string token, ref StringCollection sc) {
			if(token.CompareTo("CLEAR_THIS_AXIS")==0) {
				sc.Clear();
				return;
			}
			sc.Remove(token);
		}
	}
}
