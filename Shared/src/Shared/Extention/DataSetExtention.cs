/*
 * Builds a new DataSet that holds a copy of each source table, with its rows; the source DataSet
 * itself is left unchanged.
 */
using System.Data;

namespace Shared.Extention
{
    public static class DataSetExtention
    {
        public static DataSet CloneWithData(this DataSet ds)
        {
            var res = new DataSet();
            res.BeginInit();
            foreach (DataTable dt in ds.Tables)
            {
                res.Tables.Add(dt.Copy());
            }
            res.EndInit();
            return res;
        }
    }
}
