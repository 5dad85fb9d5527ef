/*
 * Holds the SQL text and the named parameters for the users table and for per-user databases on
 * the hosts in mydbhosts. The constructor registers the user parameters through init, each under
 * its "@" name with a SqlDbType. The account insert is generated from whatever keys the job holds
 * when it is read, so parameters added later, such as by addCreateMyDBParams, are part of it. The
 * other statements are fixed strings, and callers supply the named parameters each one uses, most
 * often @WebServicesID.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using System.Web.Mail;

using edu.zennelor.Zaldetor.Util;

namespace edu.zennelor.Zaldetor.Users
{
    /// <summary>
    /// Summary description for JobUsers.
    /// </summary>
    public class JobUsers : SqlJob
    {

        #region Constants
        // name of column where each info is kept

        public const string MyDBConnectionStatement =
            "\r\nselect u.mydbname,m.connectionstring " +
            "\r\nfrom mydbhosts m,users u " +
            "\r\nwhere u.webservicesid = @WebServicesID" +
            "\r\nand u.mydbhost = m.mydbhost";

        /// <summary>
        /// Reads the login stored for the host that the user's mydbhost points to. As with the
        /// statement above, a user whose mydbhost matches no mydbhosts row yields no row.
        /// </summary>
        public const string MyDBConnectionLoginStatement =
            "\r\nselect m.[user],m.pass from mydbhosts m,users u" +
            "\r\nwhere u.webservicesid = @WebServicesID and u.mydbhost = m.mydbhost";

        public const string MyDBServerStatement =
            "\r\nselect server from mydbhosts m, users u" +
            "\r\nwhere u.webservicesid = @WebServicesID and u.mydbhost = m.mydbhost";

        public const string HasPrivilegeStatement =
            "\r\nselect webservicesid from users where" +
            "\r\nprivileges like '%' + @Privileges + '%' and webservicesid = @WebServicesID";

        public const string MyDBHostStatement =
            "\r\nselect mydbhost from users where webservicesid = @WebServicesID";

        /// <summary>
        /// Looks up by userid, while the next statement looks up by webservicesid.
        /// </summary>
        public const string MyDBNameStatement =
            "\r\nselect mydbname from users where userid = @UserId";

        public const string MyDBNameStatementWS =
            "\r\nselect mydbname from users where webservicesid = @WebServicesID";

        public const string GetWebServicesIdStatement =
            "\r\nSelect webservicesid from users " +
            "\r\nwhere PWEncrypted = @pwencrypted" +
            "\r\nand (userid = @UserId" +
            "\r\nor email like @Email)";

        public const string FindUserStatement =
            "Select * from users ";

        public const string GetUniqueUserIdStatement =
            "select webservicesid from users where userid = @UserId";

        public const string UpdateAccountAdminStatement =
            "\r\nupdate users" +
            "\r\nset userid =@UserId\r\n," +
            "name =@Name\r\n," +
            "email =@Email\r\n," +
            "pwencrypted =@pwencrypted\r\n," +
            " privileges =@Privileges\r\n," +
            " emaillevel =@EmailLevel\r\n," +
			" gvisible = @gvisible\r\n," +
            " lastmodified =getdate()\r\n" +
            " where webservicesid = @WebServicesID";

        /// <summary>
        /// Leaves privileges untouched; every column listed is overwritten from its parameter.
        /// </summary>
        public const string UpdateAccountStatement =
            "\r\nupdate users" +
            "\r\nset userid =@UserId\r\n," +
            "name =@Name\r\n," +
            "email =@Email\r\n," +
            "pwencrypted =@pwencrypted\r\n," +
            " emaillevel =@EmailLevel\r\n," +
			" gvisible = @gvisible\r\n," +
            " lastmodified =getdate()\r\n" +
            " where webservicesid = @WebServicesID";

        /// <summary>
        /// Returns a row only for a user who already has a non-null mydbname; no row means none has
        /// been assigned.
        /// </summary>
        public const string HasMyDBStatement =
            "\r\nselect mydbname from users " +
            "\r\nwhere mydbname is not null and webservicesid = @WebServicesID";

        /// <summary>
        /// A database name cannot be a parameter, so the statement is built from the parameters as
        /// quoted names and literals and then run.
        /// </summary>
        public const string CreateMyDBStatement =
            "\r\ndeclare @sql nvarchar(1000)" +
            "\r\nset @sql = 'create database ' + quotename(@dbname) +" +
            "\r\n' on (NAME = ' + quotename(@dbname) + ', ' +" +
            "\r\n'FILENAME = ''' + replace(@DBfilename, '''', '''''') + ''', ' +" +
            "\r\n'SIZE = ' + cast(@size as varchar(12)) + ', ' +" +
            "\r\n'FILEGROWTH = 5)'" +
            "\r\nexec (@sql)";


        // table parameters and keys
        public const string SIZE = "@size";
        /// <summary>
        /// Held as a parameter but left out of the account inserts: users has no column for it.
        /// </summary>
        public const string MAX_SIZE = "@max_size";
        /// <summary>
        /// Both feed CreateMyDBStatement, which quotes the name with quotename and doubles single
        /// quotes in the file name before running the create.
        /// </summary>
        public const string DB_NAME = "@dbname";
        public const string DB_FILENAME = "@DBfilename";

        //User Info parameters
        public const string USERID = "@UserId";
        public const string NAME = "@Name";
        public const string EMAIL = "@Email";
        public const string PASSWORD = "@pwencrypted";
        /// <summary>
        /// BigInt, matching the long that DataConverter parses webservicesid into.
        /// </summary>
        public const string WEB_SERVICES_ID = "@WebServicesID";
        public const string PRIVILEGES = "@Privileges";
        public const string TIME_CREATED = "@TimeCreated";
        public const string CREATED_BY = "@CreatedBy";
        public const string EMAIL_LEVEL = "@EmailLevel";
		public const string GVISIBLE = "@gvisible";

        #endregion


        /// <summary>
        /// Registers the user parameters at once, so CreateAccountStatement works on a fresh
        /// instance and lists all of them.
        /// </summary>
        public JobUsers()
            : base()
        {
            init();
        }

        public string CreateAccountStatement
        {
            get
            {
                StringBuilder sqlString = new StringBuilder();
                sqlString.Append("insert into users (");

                string keyname;
                // The column and value lists come from two passes over this.Keys; the nth column
                // pairs with the nth parameter only because both passes see the keys in the same
                // order and skip the same key.
                foreach (Object key in this.Keys)
                {
                    keyname = key.ToString();
                    if (keyname.CompareTo(MAX_SIZE) != 0)
                    {
                        keyname = keyname.Replace("@", "");
                        sqlString.Append(keyname);
                        sqlString.Append(",");
                    }
                }
                // lastmodified closes the column list, so each generated column before it can be
                // followed by a comma.
                sqlString.Append("lastmodified ");

                sqlString.Append(") VALUES (");
                foreach (Object key in this.Keys)
                {
                    if (key.ToString().CompareTo(MAX_SIZE) != 0)
                    {
                        sqlString.Append(key);
                        sqlString.Append(",");
                    }
                }
                // Pairs with lastmodified, so the new row gets the server's time.
                sqlString.Append("getdate()");
                sqlString.Append(")");
                return sqlString.ToString();
            }
        }

        /// <summary>
        /// The same insert as CreateAccountStatement.
        /// </summary>
        public string ReplicateAccountStatement
        {
            get
            {
                return CreateAccountStatement;
            }
        }

        /// <summary>
        /// Prepares the parameters so that they can be used by the Create MyDB statement
        /// </summary>
        /// <param name="dbName"> The name of the DB to be created</param>
        /// <param name="dbFileName">The name of the database file to be created</param>
        public void addCreateMyDBParams(string dbName, string dbFileName, int size, int max_size)
        {
            // These keys stay in the job afterwards, and CreateAccountStatement lists every key
            // but @max_size.
            Add(SIZE, new JobInfo(SqlDbType.Int, 4, size));
            Add(MAX_SIZE, new JobInfo(SqlDbType.Int, 4, max_size));
            Add(DB_NAME, new JobInfo(SqlDbType.VarChar, 100, dbName));
            Add(DB_FILENAME, new JobInfo(SqlDbType.VarChar, 100, dbFileName));
        }


        public void init()
        {
            Add(USERID, new JobInfo(SqlDbType.VarChar, 32, ""));
            Add(NAME, new JobInfo(SqlDbType.VarChar, 80, ""));
            Add(EMAIL, new JobInfo(SqlDbType.VarChar, 80, ""));
            Add(PASSWORD, new JobInfo(SqlDbType.VarChar, 50, ""));
            Add(WEB_SERVICES_ID, new JobInfo(SqlDbType.BigInt, 0, 0));
            Add(PRIVILEGES, new JobInfo(SqlDbType.VarChar, 200, ""));
            Add(CREATED_BY, new JobInfo(SqlDbType.BigInt, 0, 0));
            Add(EMAIL_LEVEL, new JobInfo(SqlDbType.Int, 0, 0));
            Add(MAX_SIZE, new JobInfo(SqlDbType.Int, 0, 0));
            // Bit, because DataConverter casts gvisible straight to bool when reading users.
            Add(GVISIBLE, new JobInfo(SqlDbType.Bit, 0, 0));
        }

    }
}
