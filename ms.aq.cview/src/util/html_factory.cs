/*
 * Produces HTML fragments for the selection panes. These cover range and series panes listing
 * dimensions, hidden lists of hierarchies per dimension, member lists for flat hierarchies and
 * From/To level pickers for deep ones. Every item is a table row holding a button. Element IDs
 * combine the pane prefix, a marker and the UID, which lets the page scripts named in the handlers
 * find them. Strings placed in script calls are JavaScript-encoded first, and then the whole
 * handler is attribute-encoded. Member lists are capped by MEMBER_CAP.
 */
using System.Text;
using System.Web;

namespace ms.aq.cview.util
{
    public abstract class html_factory
    {
        /// <summary>
        /// Passed to every member query, so one list holds at most 500 members.
        /// </summary>
        public const int MEMBER_CAP=500;

        /// <summary>
        /// Range pane for the p1 plot with ID "p1r". Clicking its header selects the pane, and each
        /// dimension becomes a selectable button. The closing script resets the axis drop-down in
        /// the parent window.
        /// </summary>
        public static string GetP1HTML(table_cube_interface ci)
        {
            StringBuilder sb=new StringBuilder();
            sb.AppendLine("<div id=\"p1r\" style=\"width:400;\">");
            sb.AppendLine("<h5 onclick=\"sm.SetSelected('p1r');\" style=\"width:100%;\">" +
                "<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;\">" +
                "<tr><td>Range</td><td style=\"width:100%;text-align:right;\" " +
                "id=\"p1r_title\">No selection</td></tr></table></h5>");
            sb.AppendLine("<div id=\"p1r_pane\" sselect=\"1\" style=\"overflow:auto;\" >");
            sb.AppendLine("<table class=\"cList\" cellpadding=\"0\" cellspacing = \"0\">");
            foreach (VDimension vd in ci.GetDimensions())
            {
                DumpItem(ci, sb, vd.Name, vd.UID, "p1r", true, true);
            }
            sb.AppendLine("</table>");
            sb.AppendLine("</ul>");
            sb.AppendLine("</div>");
            sb.AppendLine("<script language=\"javascript\">window.parent.sm." +
                "Reset('p1_axis_ddl','p1Sub');</script>");
            sb.AppendLine("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as the range pane for series n, with IDs such as "p1s2", "p1s2_title" and
        /// "p1s2_pane". This is the "p1s" prefix the query factory reads.
        /// </summary>
        public static string GetP1SeriesHTML(table_cube_interface ci, int seriesNum)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<div id=\"p1s" + seriesNum + "\">");
            sb.AppendLine("<h5 onclick=\"sm.SetSelected('p1s" + seriesNum + "');\">" +
                          "<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;\">" +
                          "<tr><td style=\"white-space:nowrap\">Series " + seriesNum +
                          "</td><td style=\"width:100%;text-align:right;\" " +
                          "id=\"p1s" + seriesNum + "_title\">No selection</td></tr></table>" +
                          "</h5>");
            sb.AppendLine("<div sselect=\"1\" id=\"p1s" + seriesNum + "_pane\" style=\"overflow:auto\">");
            sb.AppendLine("<table class=\"cList\" cellpadding=\"0\" cellspacing = \"0\">");
            foreach (VDimension vd in ci.GetDimensions())
            {
                DumpItem(ci, sb, vd.Name, vd.UID, "p1s" + seriesNum, true, true);
            }
            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
            sb.AppendLine("</div>");
            return sb.ToString();
        }
        
        /// <summary>
        /// True when the first UID token of any entry compares equal to vd.UID; an empty list gives
        /// false.
        /// </summary>
        private static bool dcontainsh(VDimension vd, System.Collections.Specialized.StringCollection xc)
        {
            foreach (string s in xc)
            {
                System.Collections.Specialized.StringCollection sc = common.UID2Tokens(s);
                string p = sc[0];
                if (p.CompareTo(vd.UID) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// noleaves takes priority over the DEEP type. For a DEEP dimension, deepHList joins the
        /// hierarchy UIDs with pipes, for example "h1|h2"; otherwise it stays null. The list is
        /// emitted hidden.
        /// </summary>
        public static string GetDimensionHTML(table_cube_interface ci, out string deepHList,
                                              string prefix, VDimension vd, bool noleaves,
                                              bool selectableHierarchies)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<ul style=\"display:none\">");
            deepHList = null;
            VHierarchy[] vhs = ci.GetHierarchies(vd);
            if (noleaves)
            {
                foreach (VHierarchy vh in vhs)
                {
                    DumpItem(ci, sb, vh.Name, vh.UID, prefix, true, selectableHierarchies);
                }
            }
            else if (vd.Type == VDType.DEEP)
            {
                foreach (VHierarchy vh in vhs)
                {
                    DumpItem(ci, sb, vh.Name, vh.UID, prefix, true, selectableHierarchies, false);
                    deepHList = deepHList == null ? vh.UID : deepHList + "|" + vh.UID;
                }
            }
            else
            {
                foreach (VHierarchy vh in vhs)
                {
                    DumpItem(ci, sb, vh.Name, vh.UID, prefix, false, selectableHierarchies, false);
                }
            }
            sb.AppendLine("</ul>");
            return sb.ToString();
        }

        public static string GetHierarchyHTML(table_cube_interface ci, string prefix,VHierarchy vh)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<ul style=\"display:none\">");
            // A flat hierarchy lists up to MEMBER_CAP member buttons; any other type gets the
            // depth and From/To pickers.
            if (vh.Type == VHType.FLAT)
            {
                foreach (VMember vm in ci.GetMembers(vh, MEMBER_CAP))
                {
                    DumpItem(ci, sb, vm.Name, vm.UID, prefix, true, true);
                }
            }
            else
                DumpDeepHierarchy(ci, sb, vh, prefix);
            sb.AppendLine("</ul>");
            return sb.ToString();
        }

        public static string GetDependentLevelHTML(table_cube_interface ci, string prefix, VLevel l, string parentUID)
        {
            StringBuilder sb=new StringBuilder();
            DumpDependentMeasures(prefix, ci, sb, l, parentUID, false);
            return sb.ToString();
        }

        /// <summary>
        /// Emits one row per level, and only the second row (index 1) is displayed. The first
        /// member name of each level is passed into the call for the next level, and shallow is
        /// false only for index 1.
        /// </summary>
        private static void DumpDependentLevels(string prefix, table_cube_interface ci, StringBuilder sb, VHierarchy h)
        {
            sb.Append("<table style=\"\">");
            string style="";
            string nextValue = null;
            VLevel[] levels = ci.GetLevels(h);
            for (int i = 0; i < levels.Length; i++)
            {
                style = i == 1 ? "block" : "none";
                sb.Append("<tr style=\"display:" + style + "\">");
                sb.Append("<th style=\"text-align:left;\">" + HttpUtility.HtmlEncode(levels[i].Name) + "</th>");
                sb.Append("<td id=\"" + HttpUtility.HtmlAttributeEncode(prefix + levels[i].UID) + "\" style=\"text-align:right\">");
                nextValue = DumpDependentMeasures(prefix, ci, sb, levels[i], nextValue, !(i == 1));
                sb.Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// Emits one option per member, up to the cap. Clicking an option calls setHierarchyLevel
        /// and then setDH. Returns the first member's name, or null when there are no members.
        /// </summary>
        private static string DumpDependentMeasures(string prefix, table_cube_interface ci, StringBuilder sb, VLevel l, string parentUID, bool shallow)
        {
            VMember[] vms = ci.GetLevelMembers(l, MEMBER_CAP);
            string firstMember=null;
            sb.AppendLine("<select>");
            for (int i = 0; i < vms.Length; i++)
            {
                if (i == 0)
                    firstMember = vms[i].Name;
                sb.Append("<option value=\"" + HttpUtility.HtmlAttributeEncode(vms[i].Name) + "\" onclick=\"" +
                    HttpUtility.HtmlAttributeEncode(
                    "setHierarchyLevel('" + JsEncode(prefix) + "','" + JsEncode(l.UID) + "','" + JsEncode(vms[i].Name) + "');" +
                    "setDH('"+ JsEncode(prefix) +"','"+JsEncode(l.ParentHierarchy.UID)+"');") + "\">");
                sb.Append(HttpUtility.HtmlEncode(vms[i].Name));
                sb.Append("</option>");
            }
            sb.Append("</select>");
            return firstMember;
        }

        private static string JsEncode(string s)
        {
            return HttpUtility.JavaScriptStringEncode(s);
        }

        /// <summary>
        /// Example: parent "[A]" and child "[A-B]" give "B". Brackets are stripped, the parent text
        /// is removed, and then spaces, '-' and ':' are trimmed from the ends. A null argument
        /// throws.
        /// </summary>
        private static string RemoveParentString(string parent, string child)
        {
            if (parent == null)
                throw new System.Exception("Parent cannot be null.");
            if (child == null)
                throw new System.Exception("Child cannot be null.");
            child = child.Trim(']').Trim('[');
            parent = parent.Trim(']').Trim('[');

            return child.Replace(parent, "").Trim().Trim('-').Trim(':');
        }


        /// <summary>
        /// The depth select lists every level except "(All)" and has ID prefix+"R"+UID. The levels
        /// are then rendered twice, as From with prefix+"F" and as To with prefix+"T", so the two
        /// copies get distinct element IDs.
        /// </summary>
        private static void DumpDeepHierarchy(table_cube_interface ci, StringBuilder sb, VHierarchy h, string prefix)
        {
            sb.AppendLine("<div>Depth");
            sb.AppendLine("<select id=\"" + HttpUtility.HtmlAttributeEncode(prefix + "R" + h.UID) + "\">");
            VLevel[] sublevels = ci.GetLevels(h);
            foreach (VLevel l in sublevels)
            {
                if (l.Name == "(All)") continue;
                sb.Append("<option onclick=\"" + HttpUtility.HtmlAttributeEncode("setDH('" + JsEncode(prefix) + "','" + JsEncode(h.UID) + "');") +
                    "\" value=\"" + HttpUtility.HtmlAttributeEncode(l.UID) + "\">" + HttpUtility.HtmlEncode(l.Name) + "</option>");
            }
            sb.AppendLine("</select>");
            sb.AppendLine("</div>");
            sb.AppendLine("<div id=\"" + HttpUtility.HtmlAttributeEncode(prefix + "F" + h.UID) + "\">");
            sb.AppendLine("<fieldset style=\"margin:5 5 5 5;\">");
            sb.AppendLine("<legend>From</legend>");
            DumpDependentLevels(prefix + "F", ci, sb, h);
            sb.AppendLine("</fieldset>");
            sb.AppendLine("</div>");
            sb.AppendLine("<div id=\"" + HttpUtility.HtmlAttributeEncode(prefix + "T" + h.UID) + "\">");
            sb.AppendLine("<fieldset style=\"margin:5 5 5 5;\">");
            sb.AppendLine("<legend>To</legend>");
            DumpDependentLevels(prefix + "T", ci, sb, h);
            sb.AppendLine("</fieldset>");
            sb.AppendLine("</div>");
        }

        /// <summary>
        /// A click always toggles the button. When buttonExpands is set, Explode runs first. A
        /// 30-character name shows its first 26 characters plus "...", and the full name goes in
        /// the title. The button ID is prefix+"s_"+uid.
        /// </summary>
        private static void DumpStickyButton(StringBuilder sb, string name, string uid, string prefix, bool buttonExpands)
        {
            string cmd = "ceb.Toggle('" + JsEncode(prefix) + "','" + JsEncode(uid) + "');";
            if (buttonExpands) cmd = "ceb.Explode('" + JsEncode(uid) + "','" + JsEncode(prefix) + "');" + cmd;
            string label = name;
            if(label.Length>26)
            {
                label=label.Substring(0,26)+"...";
            }
            sb.AppendLine("<input title=\"" + HttpUtility.HtmlAttributeEncode(name) + "\" id=\"" +
                          HttpUtility.HtmlAttributeEncode(prefix + "s_" + uid) +
                          "\" sel=\"0\" type=\"button\" onclick=\"" + HttpUtility.HtmlAttributeEncode(cmd) + "\" value=\"" +
                          HttpUtility.HtmlAttributeEncode(label) + "\"/>");
        }

        /// <summary>
        /// Same as the full overload, with buttonExpands set to false.
        /// </summary>
        private static void DumpItem(table_cube_interface ci, StringBuilder sb, string name, string uid,
                                     string prefix, bool isLeaf, bool selectable)
        {
            DumpItem(ci,sb,name,uid,prefix,isLeaf,selectable,false);
        }
            
        private static void DumpItem(table_cube_interface ci, StringBuilder sb, string name, string uid,
                                     string prefix, bool isLeaf, bool selectable,bool buttonExpands)
        {
            // The cell ID is prefix+"p_"+uid. When selectable is false, the row is left empty.
            sb.AppendLine("\t<tr><td id=\"" + HttpUtility.HtmlAttributeEncode(prefix + "p_" + uid) + "\">");
            if (selectable)
                DumpStickyButton(sb, name, uid, prefix,buttonExpands);
            sb.AppendLine("</td></tr>");
        }
    }
}
