/*
 * Keeps selected tokens grouped in lists keyed by a prefix string, along with the plot type,
 * aggregate, active table and series. Tokens are added and removed per prefix. They are read back
 * flat, with their prefix prepended, or as whole lists filtered by prefix. Changing the plot type
 * discards all groups.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using ms.aq.cview.util;

namespace ms.aq.cview.query {

	/// <summary>
	/// Apparently very stupid name for a class that holds a collection of collections.
	/// Lacking a better name, it is what it is, I guess.
	/// </summary>
	public class SelectionSets // a collection of sets of all the selected tokens
	{
		public AggregateFunctions  Agg;
		public string PlotType {
			get { return ptype; }
			// Setting the same plot type again keeps the selections; any other value clears them.
			set { if(value!=ptype) { Sets.Clear(); } ptype = value; }
		}
		public string ActiveTable;
		public int    ActiveSeries;

		private string ptype;
		/// <summary>
		/// Maps a prefix string to the StringCollection of its tokens.
		/// </summary>
		Hashtable Sets = new Hashtable();
		
		public StringCollection GetAllTokens() {
			StringCollection all = new StringCollection();
			foreach(DictionaryEntry de in Sets) {
				foreach(string s in (StringCollection)de.Value) {
					all.Add(s);
				}
			}
			return all;
		}


		public string ComputeIdentifier() {
			long num = 0;
			foreach(DictionaryEntry de in Sets) {
				num += de.Key.GetHashCode();
				StringCollection colt = (StringCollection) de.Value;
				foreach( string s in colt) {
					num += s.GetHashCode();
				}
			}
			num += ptype.GetHashCode();
			num += Agg.GetHashCode();
			// Adds the hash of the current time, so repeated calls on the same selections can give
			// different identifiers.
			num += DateTime.Now.GetHashCode();
			return (Math.Abs(num)).ToString();
		}
		public StringCollection GetAllTokensWithPrefixes() {
			StringCollection all = new StringCollection();
			foreach(DictionaryEntry de in Sets) {
				foreach(string s in (StringCollection)de.Value) {
					all.Add(de.Key.ToString() + s);
				}
			}
			return all;
		}		

		public StringCollection GetCollection(string prefix)
		{			
			if ( ! this.Sets.ContainsKey(prefix) ) {
				// An unknown prefix yields a new empty collection that is not stored, so adding to
				// it changes nothing here.
				return new StringCollection();
			}
			return (StringCollection)this.Sets[prefix];
		}

		public ICollection GetPrefixes() {
			return this.Sets.Keys;
		}

		public ArrayList GetPrefixes(string prePrefix)
		{
			ArrayList rst = new ArrayList();
			foreach(object o in this.Sets.Keys)
			{
				string s = (string) o;
				if(s.StartsWith(prePrefix))
				{
					rst.Add(s);
				}
			}
			return rst;
		}
		public ArrayList GetCollectionsByPrefix(string prePrefix)
		{
			ArrayList rst = new ArrayList();
			foreach(object o in this.Sets.Keys)
			{
				if(o.ToString().StartsWith(prePrefix))
				{
					rst.Add(this.Sets[o]);
				}
			}
			return rst;
		}

		public void AddSelection(string prefix, string selection)
		{
			if ( ! this.Sets.ContainsKey(prefix) )
			{
				// Creates the list on first use; duplicates within a prefix are not filtered out.
				this.Sets.Add(prefix,new StringCollection());
			}
			StringCollection selections = (StringCollection)this.Sets[prefix];
			selections.Add(selection);
			this.Sets[prefix] = selections;
		}

		public void AddSelections(string prefix,StringCollection selections)
		{
			foreach(string s in selections)
			{
				this.AddSelection(prefix,s);
			}
		}

		public void RemoveSelection(string prefix, string selection)
		{
			if ( ! this.Sets.ContainsKey(prefix) ) return;

			StringCollection selections = (StringCollection)this.Sets[prefix];
			// The __EVERYTHING__ marker clears the whole prefix list instead of removing one
			// entry.
			if(selection == "__EVERYTHING__")
			{
				selections.Clear();
			}
			else
			{
				selections.Remove(selection);
			}
			this.Sets[prefix] = selections;
		}
		
		public void RemoveSelectionsThatContain(string prefix, string substring) {
			if ( ! Sets.ContainsKey(prefix) ) {
				return;
			}
			StringCollection allSelections = (StringCollection)this.Sets[prefix];
			// Matches are gathered first and removed afterwards, because a collection cannot be
			// changed while it is being enumerated.
			StringCollection killme = new StringCollection();
			foreach(string s in allSelections) {
				if(s.IndexOf(substring)>-1) {
					killme.Add(s);
				}
			}
			foreach(string s in killme) {
				allSelections.Remove(s);
			}
			this.Sets[prefix] = allSelections;
		}
	}
}
