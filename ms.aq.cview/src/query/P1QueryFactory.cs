/*
 * Builds the select list and the group-by clause for the p1 plot type from a SelectionSets. The
 * single "p1r" selection becomes the X column. Each entry of the constraints table becomes a Y
 * column whose name ends with a series number, and only the active series is wrapped in the chosen
 * aggregate. Both methods resolve columns through the same table_cube_interface and alias map, so
 * the group-by expression matches the X selection exactly.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using ms.aq.cview.util;

namespace ms.aq.cview.query
{
    public class P1QueryFactory
    {
        private table_cube_interface tci;

        public P1QueryFactory(table_cube_interface tci)
        {
            this.tci=tci;
        }

        /// <summary>
        /// extended must be a Hashtable that maps series keys to StringCollections; the first item
        /// of each collection names the hierarchy to select.
        /// </summary>
        public StringCollection GetSelections(SelectionSets sSets, Hashtable ftmap, Hashtable ahs, object extended)
        {
            Hashtable constraints = (Hashtable) extended;
            StringCollection selectionClause = new StringCollection();
            string col;
            //get +X+
            StringCollection sc = sSets.GetCollection("p1r");
            // At most one range selection is allowed. With none, an empty select list is returned
            // before the constraints are read.
            if (sc.Count > 1)
                throw new Exception("should only be 1, is " + sc.Count);
            if (sc.Count == 0)
                return selectionClause;
            FromTable ft=(FromTable)ftmap[sc[0]];
            string hcol=tci.Hierachy2Column(sc[0],out col,ahs);
            selectionClause.Add(ft.Alias + "." + hcol + " as " +
                    common.XDIM_PREFIX + col);
            // Assumes that at least one "p1s" collection exists. Only the first item of the first
            // collection picks the alias used for the aggregated column.
            ArrayList seriesCollectionList = sSets.GetCollectionsByPrefix("p1s");
            StringCollection scr;
            scr=new StringCollection();
            sc = (StringCollection) seriesCollectionList[0];
            string currentSeries="p1s"+sSets.ActiveSeries;
            foreach (object o in constraints.Keys)
            {
                string key=(string) o;
                if(constraints.ContainsKey(o))
                {
                    string value=((StringCollection)constraints[o])[0];
                    int parentseries=PrefixDecoder.SeriesNumFromPrefix(key);
                    // Example: if the key decodes to series 2, Agg is Sum, the alias is a, the
                    // column is c and the out name is n, the active key gives "sum(a.c) as
                    // YDIM_n_2". Any other key gives the plain "a.c as YDIM_n_2" form. Hashtable
                    // key order is unspecified, so the order of the Y columns is too.
                    if(key==currentSeries)
                    {
                        ft=(FromTable)ftmap[sc[0]];
                        hcol=tci.Hierachy2Column(value,out col,ahs);
                        selectionClause.Add(
                            common.SqlAggLookup(sSets.Agg) + "(" + ft.Alias + "." + hcol + ") as " +
                            common.YDIM_PREFIX + col+"_"+parentseries);
                    }
                    else
                    {
                        hcol=tci.Hierachy2Column(value,out col,ahs);
                        selectionClause.Add(ft.Alias+"."+hcol+" as "+common.YDIM_PREFIX+col+"_"+parentseries);
                    }
                }
            }
            return selectionClause;
        }

        public string GetGroupBy(SelectionSets sSets, Hashtable ftmap, Hashtable ahs)
        {
            StringCollection measureAliases=new StringCollection();
            string col;
            //get +X+
            StringCollection sc = sSets.GetCollection("p1r");
            // Uses the same X expression as the select list, so the aggregates are computed per X
            // value. A null or empty range returns "", which adds no grouping.
            if(sc==null || sc.Count==0)
                return "";
            FromTable ft=(FromTable)ftmap[sc[0]];
            string hcol=tci.Hierachy2Column(sc[0],out col,ahs);
            return "group by "+ft.Alias+"."+hcol;
        }

        private bool CollectionListContains(ArrayList collectionlist, string token) {
            foreach (StringCollection sc in collectionlist)
            {
                foreach (string s in sc)
                {
                    if (s == token) return true;
                }
            }
            return false;
        }
    }
}
