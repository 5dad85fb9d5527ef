/*
 * Shared constants: the upload table name and alias, the placeholder alias used by ADQLTools'
 * spacer select item, node labels, and IDENT_QRY, whose always-true 1=1 condition
 * ADQLTools.GetIdentNode extracts as a neutral replacement condition.
 */
namespace net.taltaza {
    public class CONST {
        public const string upTableName = "#upload";
        public const string upTableAlias = "up";

        public const string IGNORE_ALIAS = "no_column_specified";

        public const string UPNODE = "MyData";

        public const string PORTAL = "PORTAL";

        public const string UpNodeURL = "http://upnode.example/nodes/upnode/upnode.asmx";

        public static string[] RegMirror {
            get {
                return null;
            }
        }

        public const bool DO_SIAP = true;

        public static long hopID = 839115314;
        public static string hopTarget = "BESTDR1";

        public static string votTarget = "HopNode";

        public static string IDENT_QRY = "Select t.col From Tab t where 1=1";
    }
}
