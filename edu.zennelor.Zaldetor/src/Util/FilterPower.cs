/*
 * Rewrites a user's SQL batch into text the job servers can run. QueryToQueries picks a queue, and
 * InitQuery then rejects direct MyDB_ catalog names, strips comments, encodes bracketed names into
 * tags, and expands self-group, mydb., context and group prefixes into server.catalog.owner.object
 * names. The batch is then split on GO lines. Each piece is checked for drop-table statements, has
 * any SELECT ... INTO target moved into a trailing key comment, is decoded back to brackets and is
 * rejoined with QUERY_SEPARATOR. Other helpers read table names back out of queries and SQL
 * errors, and build the logging SQL wrapped around a job.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Configuration;
using edu.zennelor.Zaldetor.Users;
using edu.zennelor.Zaldetor.Servers;

namespace edu.zennelor.Zaldetor.Util {
    public abstract class FilterPower {

        /// <summary>
        /// Read from the do_weblog app setting on every access. A missing key gives false, and a
        /// value bool.Parse cannot read (anything but true or false, in any case) throws
        /// FormatException.
        /// </summary>
        public static bool DoWebLog
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["do_weblog"];

                if (setting != null)
                {
                    return bool.Parse(setting);
                }
                else
                {
                    return false;
                }
            }
        }

        public const string INTO_IDENT = "CASJOBS_INTO_TABLE";
        public const char QUERY_SEPARATOR = 'Π';
        public const string QUERY_PREFIX = "";
        

        /// <summary>
        /// Captures each single-quoted run of text; SQL Server error messages quote the offending
        /// name, so Invalid object name 'mydb.t1'. yields mydb.t1.
        /// </summary>
        private static System.Text.RegularExpressions.Regex getinvalidRegx =
            new System.Text.RegularExpressions.Regex("'(?<1>[^']+)'", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Group 2 is the whitespace-free token after create table, so create table t1 (a int)
        /// gives t1. The s and w constants are compile-time consts, so they can be used here before
        /// their declarations.
        /// </summary>
        private static System.Text.RegularExpressions.Regex GetCreatedTableRegex =
            new System.Text.RegularExpressions.Regex(@"(?<1>create" + s + @"table" + s + @"(?<2>" + w + "))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// This regex is used to convert square-bracketed object components into 
        /// encoded tags that will survive (and not be mistaken for regex's) when
        /// the object is split into <database>.<owner>.<object>.
        /// </summary>
        private static System.Text.RegularExpressions.Regex debracketRegx =
            new System.Text.RegularExpressions.Regex(@"\[(?<1>[^\]]+)\]", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Matches a line holding only GO, in any case, with optional spaces or tabs around it,
        /// plus its newline. Because \s also matches CR, a GO\r\n line is consumed whole.
        /// </summary>
        private static System.Text.RegularExpressions.Regex splitQueryRegx =
            new System.Text.RegularExpressions.Regex(@"(?<1>^[\s\t]*GO[\s\t]*$\n?)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// This Regex checks for MYDB_% notation, which is not allowed.
        /// </summary>
        private static System.Text.RegularExpressions.Regex MYDB_Regx =
            new System.Text.RegularExpressions.Regex(@"MYDB_", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// This is the regex used to remove the SQL Insert statement from queries, 
        /// and move it to the back of the query and format it to work with the jobs table.
        /// </summary>
        private static System.Text.RegularExpressions.Regex removeIntoRegx =
            new System.Text.RegularExpressions.Regex("(?<1>into" + s + "(?<2>" + w + "))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// This Reges is used to pick out fully qualified MyDB objects in queries, 
        /// so they can be replaced with their fully-qualified equvilents, where 
        /// fully qualified means: MyDB_xxxx.Catalog.User.obj.
        /// </summary>
        private static System.Text.RegularExpressions.Regex mydbRegx =
            new System.Text.RegularExpressions.Regex("(?<1>mydb\\.)(?<2>" + w + ")", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Matches dbo. anywhere, in any case; PrepareMyDBFunctions swaps it for the MyDB user
        /// name.
        /// </summary>
        private static System.Text.RegularExpressions.Regex dboRegex =
            new System.Text.RegularExpressions.Regex(@"dbo\.", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Finds a drop table statement.  We need to check if objects are published...
        /// </summary>
        private static System.Text.RegularExpressions.Regex dropTableRegx =
            new System.Text.RegularExpressions.Regex("drop" + s + "table" + s + "(?<1>" + w + ")", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Three dot-separated tokens: group 4 is the first, group 1 the second, and group 2 the
        /// third, which stops at a space or parenthesis. For grp.alice.t1, group 1 is alice and
        /// group 2 is t1.
        /// </summary>
        public static System.Text.RegularExpressions.Regex grpRegx =
            new System.Text.RegularExpressions.Regex(@"(?<3>(?<4>" + w + @")\.(?<1>" + w + @")\.(?<2>" + nbw + @"))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        
        /// <summary>
        /// s is a run of spaces, LFs, tabs or CRs. w is a run of anything else, so it takes dots
        /// and punctuation along (mydb.t1, gives t1,). nbw also stops at parentheses.
        /// </summary>
        private const string s = @"[\ \n\t\r]+";
        private const string nbw = @"[^\ \t\(\)\n]+";
        private const string bw = @"\[[^\]]+\]";
        private const string w = @"[^\ \t\n\r]+";
        private const RegexOptions defaultOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled;

        /// <summary>
        /// Tags that DebracketQuery substitutes for characters inside [..] names. RebracketQuery
        /// turns every occurrence back, including any the user typed literally.
        /// </summary>
        private const string WS = "__WS_";
        private const string NL = "__NL_";
        private const string TAB = "__TAB_";
        private const string DOT = "__DOT_";
        private const string CR = "__CR_";
        private const string OBR = "__OBR_";
        private const string CBR = "__CBR_";

        private const string INSERT = "insert";
        /// <summary>
        /// Only a SqlException whose message contains Invalid object name yields a value: the first
        /// quoted name in the message. Every other exception gives null.
        /// </summary>
        public static string GetInvalidObjectFromError(Exception e)
        {
            if (e is System.Data.SqlClient.SqlException && e.Message.IndexOf("Invalid object name") > -1) { 
                return getinvalidRegx.Match(e.Message).Result("$1");
            } return null;
        }

        /// <summary>
        /// Collects every quoted name in the message. For example, Invalid column name 'ra'.
        /// Invalid column name 'dec'. builds "ra,dec,", which is trimmed and split into { "ra",
        /// "dec" }.
        /// </summary>
        public static string[] GetInvalidColumnsFromError(Exception e)
        {            
            if (e is System.Data.SqlClient.SqlException && e.Message.IndexOf("Invalid column name") > -1) { 
                Match m = getinvalidRegx.Match(e.Message);
                string a = "";
                while (m.Success)
                {
                    a += m.Result("$1") + ",";
                    m = m.NextMatch();
                }
                return a.Trim(',').Split(',');
            }
            return null;
        }

        public static string GetSelectIntoTable(string qry) {
            int k = qry.IndexOf(INTO_IDENT);
            if (k < 0) { return null; }
            int start = qry.IndexOf(":",k)+1;
            int end = qry.IndexOf("*/",k);
            qry = qry.Substring(start,end-start);            
            return qry.Substring( qry.IndexOf('.')+1 );
        }

        /// <summary>
        /// Adds the name after each create table in order, keeping duplicates; a query with none
        /// gives an empty collection.
        /// </summary>
        public static StringCollection GetCreatedTables(string qry) {
            StringCollection tables = new StringCollection();
            Match m = GetCreatedTableRegex.Match(qry);

            while (m.Success) {
                tables.Add( m.Result("$2") );
                m = m.NextMatch();
            }
            return tables;
        }

        /// <summary>
        /// For mydb (any case, spaces trimmed), the host is mydbhost lowercased with brackets
        /// trimmed, so [Srv1] gives srv1. Otherwise the servers are scanned for a matching target
        /// and queue. No match throws ZaldetorJobsException.
        /// </summary>
        private static string getHost(long wsid, string target, int queue, string mydbhost, Server[] allservers) {
                        
            target = target.ToLower().Trim();

            string chosenHost = null;

            if (target.CompareTo("mydb") == 0) {
                chosenHost = mydbhost.ToLower().Trim().Trim(new char[]{'[',']'});
            } else {
                    // There is no break, so when several servers match, the last one in allservers
                    // wins.
                    foreach (Server s in allservers) {
                        if (s.Target.ToLower().Trim() == target && s.Queue == queue) {
                            chosenHost = s.Host.ToLower().Trim();                        
                        }
                   }
            }

            if (chosenHost == null) { throw new ZaldetorJobsException("Could not resolve " + target + "/" + queue); }
            return chosenHost;

        }

        /// <summary>
        /// wsid
        /// qry = current query
        /// 
        /// 1. resolve any target.context_name.objects_name to [host].[cat].dbo.object
        /// </summary>
        public static string InitQuery(long wsid, string qry, string[] mydbhcu, string target, int estimate) {

            // mydbhcu holds the caller's MyDB host, catalog and user, in that order, and estimate
            // is the queue already chosen by QueryToQueries. An unresolvable target throws here,
            // before any rewriting.
            Server[] allservers = new edu.zennelor.Zaldetor.Servers.ZaldetorServers().FindServers( ID.SERVICE_ID, wsid );
            string chosenHost = getHost(wsid, target, estimate, mydbhcu[0], allservers);

			// This runs on the raw text, before comments are stripped, so MYDB_ inside a comment
			// or literal is rejected too.
			DenyDirectMyDBQueries(qry);
            qry = FilterFactory.KillComments(qry);
            qry = qry.Replace("..", ".");
		
            // This must run before the substitutions: it turns bracketed names into single
            // whitespace- and dot-free tokens that the w-based patterns can match. QueryToQueries
            // decodes each piece afterwards.
            qry = DebracketQuery(qry);
            // Self references such as grp.alice.t1 become mydb.t1 here, so SubstituteMyDB on the
            // next line expands them.
            qry = SubstituteSelfGroups(wsid, qry);
            qry = SubstituteMyDB(qry, mydbhcu);
			// This runs before SubstituteContexts, so the .dbo. parts that step inserts are not
			// rewritten to the MyDB user.
			qry = PrepareMyDBFunctions(qry, target, mydbhcu[2]);
            qry = SubstituteContexts(wsid, qry, estimate, target, chosenHost, allservers);
            qry = SubstituteGroups(wsid, qry, mydbhcu[2]);

            return qry;
        }

		/// <summary>
		/// Uppercases a local copy so that every casing of MyDB_ is caught; the method only throws
		/// or returns.
		/// </summary>
		public static void DenyDirectMyDBQueries(string qry) {
			qry = qry.ToUpper();
			if( qry.IndexOf("MYDB_") > -1) { throw new ZaldetorJobsException("Queries may not directly reference MyDB catalogs."); }
		}

        public static string PrepPlanQuery(string qry)
        {
            qry = FilterFactory.KillComments(qry).Trim();

            if (qry.ToUpper().StartsWith("SELECT"))
            {
                qry = RemoveIntoClause(qry, new string[] { "[MYDBHOST]", "[MYDBCAT]", "[MYDBUSER]" });
            }

            return qry;
        }

        /// <summary>
        /// Checks for objects enclosed in square brackets, and encodes them
        /// with <space>=__WS, <newline>=__NL, <tab>=__TAB, <.> = __DOT
        /// so that the query can be searched by regex without being hindered by spaces
        /// or dots.
        /// </summary>
        /// <param name="qry"></param>
        /// <returns></returns>
        private static string DebracketQuery(string qry) {

            // For example, [my table.x] becomes __OBR_my__WS_table__DOT_x__CBR_. Matches come from
            // the original text while Replace rewrites every copy, so a repeated bracketed name is
            // handled at its first match.
            Match m = debracketRegx.Match(qry);
            while (m.Success) {        
                string obj = m.Result("$1");
                string convert = obj.Replace(" ",WS);
                convert = convert.Replace("\n", NL);
                convert = convert.Replace("\r", CR);
                convert = convert.Replace("\t",TAB);
                convert = convert.Replace(".",DOT);
                convert = OBR+convert+CBR;
                qry = qry.Replace("[" + obj + "]",convert);
                m = m.NextMatch();
            }

            return qry;
        }

        /// <summary>
        /// returns encoded tags in the query back to their plain text
        /// versions, to reconstruct a query that was encoded by DebracketQuery.
        /// </summary>
        /// <returns></returns>
        private static string RebracketQuery(string qry) {

            qry = qry.Replace(WS, " ");
            qry = qry.Replace(NL, "\n");
            qry = qry.Replace(CR, "\r");
            qry = qry.Replace(TAB, "\t");
            qry = qry.Replace(DOT, ".");
            qry = qry.Replace(OBR, "[");
            qry = qry.Replace(CBR, "]");
            return qry;
        }

        /// <summary>
        /// splits the query on the GO phrase.  Go phrase must be at the start of a line
        /// and can have preceding and trailing spaces.
        /// </summary>
        private static string[] SplitQuery( string qry ) {

            // Matches index the original string, so offset tracks the shift: each GO line of
            // length L becomes one separator, moving later positions by 1 - L. For select
            // 1\nGO\nselect 2, GO\n at index 9 (L = 3) becomes a separator at 9 and offset becomes
            // -2.
            Match m = splitQueryRegx.Match(qry);
            int offset = 0;
   
            while (m.Success) {
                qry = qry.Remove (m.Index + offset, m.Result("$1").Length);
                qry = qry.Insert(m.Index + offset, QUERY_SEPARATOR + "");
                offset += 1 - m.Result("$1").Length;
                m = m.NextMatch();
            }
            qry = qry.Trim(' ').Trim('\n').Trim('\t').Trim('\r');
            // Trimming separators at the ends keeps a leading or trailing GO from producing empty
            // end pieces. Two GO lines in a row still leave an empty piece between them.
            qry = qry.Trim(QUERY_SEPARATOR);
            return qry.Split( new char[]{QUERY_SEPARATOR} );
        }

        /// <summary>
        /// mydb_h_c_u splits on dots into host, catalog and user. The closest queue for target and
        /// estimate is returned through actualqueue and also serves as InitQuery's estimate. Pieces
        /// are joined by the separator, and the trailing separator is trimmed.
        /// </summary>
        public static string QueryToQueries(long wsid, string mydb_h_c_u, string target, int estimate, string qry, out int actualqueue) {

            string[] mydbhcu = mydb_h_c_u.Split('.');
            string res = "";
            string subQry = "";
            actualqueue = new edu.zennelor.Zaldetor.Servers.ZaldetorServers().ClosestQueue(ID.SERVICE_ID, wsid, target, estimate).Queue;
            qry = InitQuery(wsid, qry, mydbhcu, target, actualqueue);

            foreach (string s in SplitQuery(qry)) {

                subQry = s;
                string upper = subQry.ToUpper().Trim();
                CheckDropTable(wsid, qry);

                // This is a substring test over the whole piece, so any piece containing SELECT
                // anywhere goes through RemoveIntoClause.
                if (upper.IndexOf("SELECT") > -1) {                   
                    subQry = RemoveIntoClause(subQry, mydbhcu);    
                } 

                subQry = RebracketQuery(subQry);
                if(upper.IndexOf("SELECT") > -1) {  subQry = subQry == null?"":subQry;   }
                res += subQry + QUERY_SEPARATOR;
            }
            return res.Trim(new char[] { QUERY_SEPARATOR });
        }

        private static void ValidateQuery(string qry) {
            if(MYDB_Regx.Match(qry).Success) {
                throw new Exception("Please use format 'MYDB.<OBJECT> rather than 'MYDB_<XXXXXXX>.<OBJECT>'.");   
            }
        }

        private static string RemoveIntoClause(string qry, string[] mydbhcu) {
			
			Match m = removeIntoRegx.Match(qry);

			if (!m.Success) { return qry; }
			string intoClause = m.Result("$1");
			string into = m.Result("$2").Trim();

			if (into.StartsWith("@") || into.StartsWith("#")) { return qry; }
            if (previousWord(qry, m.Index - 1).ToLower().CompareTo(INSERT) == 0) { return qry; }

			qry = qry.Replace(intoClause, "");
			// A target already naming a MYDB_ catalog is kept as written; anything else is
			// expanded as a MyDB object.
			if (into.ToUpper().IndexOf("MYDB_") == -1) {
				into = "mydb." + into;
				into = SubstituteMyDB(into, mydbhcu);
			}

	        qry += EncloseKey( INTO_IDENT, into);

			return qry;
		}

        /// <summary>
        /// Returns the word ending at or before start_at. For insert into t, start_at is 6: the
        /// first loop stops at 5, the second walks back to 0, and Substring(0, 6).Trim() gives
        /// insert. A start_at of -1 (into at the very start) returns an empty string.
        /// </summary>
        private static string previousWord(string qry, int start_at) {
            string res = "";
            int pIndex = start_at;
            for (int i = start_at; i >= 0; i--) {
                if (!isWhiteSpace(qry[i])) {
                    pIndex = i;
                    break;
                }
            }
            for (int i = pIndex; i >= 0; i--) {
                if (isWhiteSpace(qry[i]) || i <= 0) {
                    pIndex = i;
                    break;
                }
            }
            if (pIndex == start_at) { return res; }
            return qry.Substring(pIndex, start_at - pIndex).Trim();
        }

        private static bool isWhiteSpace(char c) {
            return (c == ' ' || c == '\n' || c == '\t' || c == '\r'); 
        }

        /// <summary>
        /// With { h, c, u }, mydb.t1 becomes h.c.u.t1. A token ending in ) and containing ( is
        /// treated as a function, so mydb.f(1) becomes the three-part c.u.f(1). Replace rewrites
        /// every identical copy at once.
        /// </summary>
        private static string SubstituteMyDB(string qry, string[] mydbhcu) {
            Match m = mydbRegx.Match(qry);
            while (m.Success) {
                string x = m.Result("$2").Trim();
                if (x != null && x.EndsWith(")") && x.IndexOf("(") > -1) {
                    qry = qry.Replace(m.Value, mydbhcu[1] + "." + mydbhcu[2] + "." + m.Result("$2"));
                } else {
                    qry = qry.Replace(m.Value, mydbhcu[0] + "." + mydbhcu[1] + "." + mydbhcu[2] + "." +  m.Result("$2"));
                }
                m = m.NextMatch();
            }
            return qry;
        }

        private static string EncloseKey(string key, string val) {
            return "/*" + key + ":" + val + "*/";
        }

        /// <summary>
        /// Only applies to target MYDB (any case, trimmed): every dbo. becomes &lt;mydbuser&gt;.,
        /// so dbo.f(1) with user u becomes u.f(1). Other targets are returned unchanged.
        /// </summary>
        private static string PrepareMyDBFunctions(string qry, string target, string mydbuser) {
            if (target.Trim().ToUpper().CompareTo("MYDB") != 0) {
                return qry;
            }
            return dboRegex.Replace(qry, mydbuser + ".");
        }

        #region Weblog Code

        /// <summary>
        /// Builds the SQL run before a job. Single quotes in qry and ip are doubled to fit inside
        /// literals, and a null ip becomes an empty string. Host, CPU counter and ip go into
        /// #CJOBS_TMP12345 for GetCloser to read, so both scripts must run in one session, with
        /// this one first.
        /// </summary>
        public static string GetLogStart(long wsid, string qry, string ip) {

            string quer = qry.Replace("'", "''");
            string ipq = ip == null ? null : ip.Replace("'", "''");
            return
@"
declare @hn nvarchar(128); 
set @hn=host_name(); 
declare @date datetime; 
set @date = getdate(); 
declare @cpustart int; 
set @cpustart = @@CPU_BUSY; 
declare @ip nvarchar(128); 
set @ip = '" + ipq + @"'; 
select @cpustart as cpustart, @ip as ip, @hn as hn into #CJOBS_TMP12345
exec weblog.dbo.spLogSqlStatement N'" + quer + "','ZaldetorJobs',@hn,@ip,'" + wsid + @"',@date;
";
        }

        public static string GetCloser(long wsid, string message) {
            if (message != null) { message = message.Replace("'", "''"); }
            return @"
declare @r int; 
set @r = @@rowcount; 
declare @hn nvarchar(128); 
select @hn=hn from #CJOBS_TMP12345; 
declare @cpustart int; 
select @cpustart=cpustart from #CJOBS_TMP12345; 
declare @ip nvarchar(128); 
select @ip=ip from #CJOBS_TMP12345; 
declare @edate datetime; 
set @edate = getdate(); 
declare @btime int; 
set @btime = @@CPU_BUSY - @cpustart; 
declare @date datetime; 
set @date = getdate(); 
exec weblog.dbo.spLogSqlPerformance 'ZaldetorJobs',@hn,@ip,'" + wsid + @"',@date,@btime,@edate,@r,'" + message + @"';";

        }

        #endregion

        /// <summary>
        /// Rewrites whitespace-preceded &lt;target&gt;.&lt;name&gt; references for each non-MyDB
        /// server whose queue lies on the same side of 5 as estimate; together, the two conditions
        /// mean both are below 5 or both are 5 and up. Tables become [host].[catalog].dbo.name and
        /// functions become [catalog].dbo.name, using the closest queue for that target. For
        /// example, " ctx.t1" becomes " [h1].[c1].dbo.t1".
        /// </summary>
        private static string SubstituteContexts(long wsid, string qry, int estimate,  string chosenTarget, string chosenHost, Server[] allservers) {

            chosenTarget = chosenTarget.ToLower().Trim();
            
            Regex m;

            ZaldetorServers zaldetorServers = new ZaldetorServers();

            foreach (Server s in allservers)  {
                if (estimate >= 5 || s.Queue < 5)  {
                    if (estimate < 5 || s.Queue >= 5) {
                        if (s.Target.Trim().ToUpper().CompareTo("MYDB") != 0) {
                        
                            m = new Regex(@"[\s\n\t]+" + s.Target + @"\.(?<1>[^\s\n\t]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

                            if (m.IsMatch(qry)) {
                            
                                Match mm = m.Match(qry);
                                while (mm.Success) {
                                    bool isFunct = false;
                                    string objectName = mm.Result("$1");

                                    // Names with a further dot, such as ctx.owner.t1, are left as
                                    // written.
                                    if (objectName.IndexOf('.') > -1) {
                                        mm = mm.NextMatch();
                                        continue;
                                    }


                                    if (objectName.Trim().EndsWith(")") && objectName.IndexOf("(") > -1) {
                                        isFunct = true;
                                        // A function is accepted only from a context whose host
                                        // equals the job's chosen host; any other throws.
                                        if (s.Host.ToLower().Trim().CompareTo(chosenHost) != 0) {
                                            throw new ZaldetorJobsException(objectName + " is invalid: You cannot call functions from outside than their original context. The only allowed prefix for functions is 'dbo'.");
                                        }
                                    }

                                    Server chosen = zaldetorServers.ClosestQueue(ID.SERVICE_ID,wsid, s.Target, estimate);

                                    if (isFunct) {
                                        qry = qry.Replace(mm.Value, " [" + chosen.Catalog + "].dbo." + objectName);
                                    } else {
                                        qry = qry.Replace(mm.Value, " [" + chosen.Host + "].[" + chosen.Catalog + "].dbo." + objectName);
                                    }

                                    mm = mm.NextMatch();
                                }
                            }
                        }
                    }
                }

            }

            return qry;
        }

        /// <summary>
        /// Each drop table &lt;name&gt; is compared against the caller's published tables with
        /// ArrayList.Contains. A published table throws; any other is purged through TableJobs
        /// immediately, while the text is still being prepared.
        /// </summary>
        private static void CheckDropTable(long wsid, string qry) {
            Match m = dropTableRegx.Match(qry);
            ArrayList published = new edu.zennelor.Zaldetor.Jobs.TableJobs().GetPublishedTablesList(wsid);

            edu.zennelor.Zaldetor.Jobs.TableJobs tj = new edu.zennelor.Zaldetor.Jobs.TableJobs();
            while (m.Success) {
                string dropTable = m.Result("$1");
                if (published.Contains(dropTable)) {
                    throw new Exception(dropTable + " is published.  You must unpublish this table before you can drop it.");
                }
                tj.PurgeTable(wsid, dropTable);
                m = m.NextMatch();
            }
        }

        /// <summary>
        /// Each entry in the caller's group-table list splits on dots into three parts, and the
        /// pattern accepts each part bare or wrapped in bracket tags. For each match, the second
        /// part is looked up as a user id and read permission on the third is checked. The match
        /// then becomes [host].[catalog].[mydbLogin].[table] on that user's MyDB server.
        /// </summary>
        private static string SubstituteGroups(long wsid, string qry, string mydbLogin) {

            ZaldetorUsers cu = new ZaldetorUsers();
            ArrayList l = new edu.zennelor.Zaldetor.Jobs.TableJobs().GetGroupTablesList(wsid);
            ZaldetorGroups cg = new ZaldetorGroups();

            foreach ( object o in l) {
                string[] grp = o.ToString().Split('.');
                String rpattern = "(" + OBR + ")?" + grp[0] + "(" + CBR + ")?" + @"\." + "(" + OBR + ")?" + grp[1] + "(" + CBR + ")?" + @"\." + "(" + OBR + ")?" + grp[2] + "(" + CBR + ")?";

                for (Match m = Regex.Match(qry, rpattern); m.Success; m = m.NextMatch()) {

                    string item = m.Value.Replace(OBR,"").Replace(CBR,"");
                    string[] items = item.Split('.');

                    long targetwsid = cu.GetWebServiceId(ID.SERVICE_ID, items[1]);
                    User u = cu.FindUser(ID.SERVICE_ID, " userid = '" + items[1].Replace("'", "''") + "'")[0];

                    if (!cg.CanReadTable(wsid, u.WebServicesID, items[2] )) {
                        throw new Exception("You do not have permission to read " + items[2]);
                    }

                    Server s = cu.MyDBServerObject(targetwsid);
                    // Real brackets are written here, so the later RebracketQuery leaves this text
                    // as it is.
                    string substituteString = "[" + s.Host + "].[" + s.Catalog + "].[" + mydbLogin + "].[" + items[2] + "]";                    
                    qry = qry.Replace(m.Value, substituteString);
                    
                }
            
            }

            return qry;
        }

        /// <summary>
        /// Each three-part name whose second part equals the caller's own user id (ignoring case
        /// and spaces) becomes mydb.&lt;third part&gt;, so SubstituteMyDB later points it at the
        /// caller's MyDB. For user alice, grp.alice.t1 becomes mydb.t1.
        /// </summary>
        private static string SubstituteSelfGroups(long wsid, string qry) {

            User u = new ZaldetorUsers().FindUser(ID.SERVICE_ID, " webservicesid = " + wsid)[0];
            string selfUserID = u.UserID.ToLower().Trim();
            Match m = grpRegx.Match(qry);

            while (m.Success) {

                string a = m.Result("$1");

                if (a != null) {
                    a = a.ToLower().Trim();
                    if (a != null && a.CompareTo(selfUserID) == 0) {
                        qry = qry.Replace(m.Value, "mydb." + m.Result("$2"));
                    }
                }
                m = m.NextMatch();
            }
            return qry;
        }
    }
}
