/*
 * Reads SQL Server hosts, users, catalogs and passwords from a batch-admin database, then connects
 * with an admin login from app settings to make each listed host a linked server on every listed
 * host, and to map remote logins in each listed catalog. The constructor loads the three-table
 * DataSet once; SetupLinks reads table 0 and SetupUsers reads table 2. Main runs links before
 * users because sp_addlinkedsrvlogin needs the linked server to exist. Failures per host and per
 * statement are printed to the console, and the loops go on.
 */
namespace edu.zennelor.Zaldetor.CJSetup
{
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Collections.Specialized;

// SERVERS_AND_CATS_QRY result:
//  Results.Tables.Count = 3;
//  Result 0) serversAndCats.Tables[0].Columns = {host}  -- the host column
//  Result 1) serversAndCats.Tables[1].Columns = {usr}   -- the user column
//  Result 2) serversAndCats.Tables[2].Columns = {usr, host, cat, pw} 
//            -- usr, target_host, target_cat, target_pw

internal class CJSetup
{
    public static void Main()
    {
        // The constructor runs the source query, so a failure to reach the batch-admin database
        // ends Main before any setup.
        CJSetup cjs = new CJSetup();
        cjs.SetupLinks();
        cjs.SetupUsers();
    }
    
    const string CAT_USERS_QRY =
        "execute sp_helpuser";
    /// <summary>
    /// Read once per instance from AppSettings; a missing key gives null.
    /// </summary>
    private string BA_CSTRING = ConfigurationSettings.AppSettings["BatchAdminCSTRING"];
    private string ADMIN_LOGIN = ConfigurationSettings.AppSettings["adminLogin"];
    
    /// <summary>
    /// Prepends to the admin login text, e.g. host "db1", cat "master" and login L give "Data
    /// Source = db1; Initial Catalog = master; Connection Timeout=5; L".
    /// </summary>
    private string getAdminCString(string host, string cat) {
        string cs = ADMIN_LOGIN;
        cs = "Connection Timeout=5; " + cs;
        cs = "Initial Catalog = " + cat + "; " + cs;
        cs = "Data Source = " + host + "; " + cs;
        return cs;
    }
    
    private const string LINKED_TO_QRY =
        "exec sp_linkedservers";
    /// <summary>
    /// UNION removes duplicate rows from the two sources; the three selects then return the three
    /// tables described above, in that order.
    /// </summary>
    private const string SERVERS_AND_CATS_QRY =
@"
select * into #cats from (
    select usr, host, cat, [password] as pw 
    from servers
    where target not like '%MYDB%'
    union
    select mh.usr, mh.server as host, mydbname as cat, mh.pass as pw
    from users u, mydbhosts mh
    where mydbname is not null
    and u.mydbhost = mh.mydbhost
) cats
select distinct host from #cats --servers
select distinct usr from #cats --users
select * from #cats --catalogs
";
    
    private DataSet serversAndCats;
    public CJSetup() {
        serversAndCats = select(SERVERS_AND_CATS_QRY, BA_CSTRING);
    }
    
    public void SetupLinks() {
        Console.WriteLine("Checking links ".PadRight(79,'-'));
        // Every distinct host acts as source and, in the inner loop, as remote, so n hosts give
        // n*n link attempts, including a host linked to itself.
        foreach (DataRow linkedSrc in serversAndCats.Tables[0].Rows) {
            string linkedSrcName = linkedSrc["host"] as string;
            string adminCString = getAdminCString(linkedSrcName, "master");
            try {
                // If this host can't be reached, the outer catch skips all links from it.
                DataSet existingLinks = select(LINKED_TO_QRY, adminCString);
                foreach(DataRow linkedRemote in serversAndCats.Tables[0].Rows) {
                    string linkedRemoteName = linkedRemote["host"] as string;
                    Console.WriteLine(("[" + linkedSrcName + "]").PadRight(50) 
                        + " -> " + ("[" + linkedRemoteName + "]").PadLeft(25));
                    try {
                        exec(getLinkQuery(linkedRemoteName), adminCString);
                    } catch (Exception e) {
                        // "already exists." errors are silent so reruns don't report links made
                        // before; any other error is printed.
                        if (e.Message.IndexOf("already exists.") == -1)
                            Console.WriteLine("ERROR: Failed to create link from [" 
                                + linkedSrcName + "] to [" + linkedRemoteName + "]\n"
                                + e.Message);
                    } // try link from linked to remote
                } // foreach
            } catch (Exception e) {
                Console.WriteLine("ERROR: Could not connect to [" + linkedSrcName + "]\n"
                    + e.Message);
            }  // try connect to linked
                
        } // foreach
    }
    
    public void SetupUsers() {
        Console.WriteLine("Checking users ".PadRight(79,'-'));
        // Each catalog row is a target; the inner loop maps every host/login pair in table 2 into
        // it.
        foreach (DataRow row in serversAndCats.Tables[2].Rows) {
            string targetHostName = row["host"] as string;
            string targetCatalog = row["cat"] as string;
            string adminCString = getAdminCString(targetHostName, targetCatalog);
            // Reset for each target row, so deduplication only spans one target.
            StringCollection createdLinks = new StringCollection();
            
            
            try {
                DataSet existingUsers = select(CAT_USERS_QRY, adminCString);
                foreach (DataRow userRow in serversAndCats.Tables[2].Rows) {
                    string linkedHostName = userRow["host"] as string;
                    string linkedHostLogin = userRow["usr"] as string;
                    string linkedHostPW = userRow["pw"] as string;
                    // Rows sharing host and usr but differing in cat give the same key, e.g. two
                    // catalogs on "h1" for "u", so only the first is mapped.
                    if (createdLinks.Contains(targetHostName + targetCatalog + linkedHostName + linkedHostLogin))
                        continue;
                    createdLinks.Add(targetHostName + targetCatalog + linkedHostName + linkedHostLogin);
                    Console.WriteLine(("Creating [" + targetHostName + "].[" 
                        + targetCatalog + "]").PadRight(50) + " -> "
                        + (linkedHostName + "." + linkedHostLogin).PadLeft(25));
                    try {
                        exec(getLinkLoginQuery(linkedHostName, linkedHostLogin, 
                            linkedHostPW), adminCString);
                    } catch (Exception e) {
                        Console.WriteLine(e.Message);
                    }
                } // foreach usr (user <- server <- cat)
            } catch (Exception e) {
                Console.WriteLine("ERROR: Could not connect to [" + targetHostName + "]\n"
                    + e.Message);
            } // try getUsers(target)
        } // foreach target rows
    }
    
    /// <summary>
    /// Compares trimmed, upper-cased text, so " abc" matches "ABC", and a null or DBNull cell
    /// matches an empty or null s.
    /// </summary>
    private bool colContainsString(DataTable hasCol, string colName, string s) {
        s = formatDBString(s);
        foreach (DataRow row in hasCol.Rows) {
            string t = formatDBString(row[colName] as string);
            if (t.CompareTo(s) == 0)
                return true;
        }
        return false;
    }
    
    private string formatDBString(string s) {
        if (s == null)
            return "";
        return s.Trim().ToUpper();
    }
    
    /// <summary>
    /// Doubling quotes keeps the value inside its literal; null comes back null and concatenates as
    /// empty.
    /// </summary>
    private string escapeSqlLiteral(string s) {
        if (s == null)
            return s;
        return s.Replace("'", "''");
    }
    
    private string getLinkQuery(string remoteServerName) {
        return "EXEC master.dbo.sp_addlinkedserver @server = N'" + escapeSqlLiteral(remoteServerName) 
            + "', @srvproduct=N'SQL Server'";
    }
    
    private string getLinkLoginQuery(string remoteServerName, string remoteLogin,
            string remotePW) {
        // Arguments are server, useself 'false', locallogin NULL (all local logins), remote user
        // and remote password.
        return "EXEC sp_addlinkedsrvlogin '" + escapeSqlLiteral(remoteServerName) + "', 'false', NULL, '"
            + escapeSqlLiteral(remoteLogin) + "', '" + escapeSqlLiteral(remotePW) + "'";
    }
    
    /// <summary>
    /// Fill adds one table per result set, which is how the three-select query becomes Tables[0] to
    /// Tables[2]; the connection is disposed before return.
    /// </summary>
    private DataSet select(string qry, string cstring) {
        using (SqlConnection conn = new SqlConnection(cstring)) {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand(qry, conn)) {
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }
    }
    
    /// <summary>
    /// Each call opens and closes its own connection; errors propagate to the caller's catch.
    /// </summary>
    private void exec(string qry, string cstring) {
        using (SqlConnection conn = new SqlConnection(cstring)) {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand(qry, conn)) {
                cmd.ExecuteNonQuery();
            }
        }
    }
    
} // class CJSetup
} // namespace edu.zennelor.Zaldetor.CJSetup
