/*
 * Looks up a column of the DataSet's first table by name, then copies that column's value from
 * every row into an array; ColumnValues throws when no column matches.
 */
using System;
using System.Data;

namespace edu.zennelor.Zaldetor.Util
{
    public class DataSetUtils
    {
        public static int ColumnIndex(DataSet ds, string columnName)
        {
            for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
            {
                DataColumn dc = ds.Tables[0].Columns[i];
                // This is a case-sensitive substring test, so the first column whose name contains
                // columnName wins: "ra" finds "dec_ra" if that column comes first, and an empty
                // name matches column 0.
                if (dc.ColumnName.IndexOf(columnName) != -1)
                {
                    return i;
                }
            }
            return -1;
        }

        public static object[] ColumnValues(DataSet ds, string columnName)
        {
            int colIdx = DataSetUtils.ColumnIndex(ds, columnName);

            if (colIdx == -1)
            {
                throw new Exception("Column " + columnName + " does not exist.");
            }
            
            object[] res = new object[ds.Tables[0].Rows.Count];

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                res[i] = ds.Tables[0].Rows[i][colIdx];
            }

            return res;
        }
    }
}
