using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Caching;
using SubSonic;

namespace Catalyst
{
    /// <summary>
    /// Keeps every row of a table in the ASP.NET cache (HttpRuntime.Cache) under GetCacheKey(table),
    /// read once from the table's provider. Removing that key makes the next request read again.
    /// </summary>
    public static class CachedDataLoader
    {
        public class DataRequest
        {
            TableSchema.Table table;
            public TableSchema.Table Table
            {
                get { return table; }
            }

            Dictionary<string, OrderByDirection> orderBys;
            /// <summary>May be null.</summary>
            public Dictionary<string, OrderByDirection> OrderBys
            {
                get { return orderBys; }
            }

            public DataRequest(TableSchema.Table Table) : this(Table, null) { }

            public DataRequest(TableSchema.Table Table, Dictionary<string, OrderByDirection> OrderBys)
            {
                this.table = Table;
                this.orderBys = OrderBys;
            }
        }

        public static string GetCacheKey(TableSchema.Table Table)
        {
            return "Catalyst.CachedDataLoader:" + Table.Provider.Name + ":" + Table.TableName;
        }

        /// <summary>
        /// All rows of the request's table, shared by every caller: don't change them.
        /// </summary>
        public static DataTable GetCachedData(DataRequest Request)
        {
            Cache cache = HttpRuntime.Cache;
            string key = GetCacheKey(Request.Table);
            DataTable data = cache[key] as DataTable;
            if (data == null)
            {
                data = new DataTable(Request.Table.TableName);
                using (IDataReader reader = new Query(Request.Table).ExecuteReader())
                {
                    data.Load(reader);
                }
                cache.Insert(key, data);
            }
            return data;
        }

        /// <summary>
        /// A new object for each cached row, in the order the request's OrderBys give.
        /// </summary>
        public static List<T> GetCachedList<T>(DataRequest Request) where T : IBusinessObject, new()
        {
            DataView view = new DataView(GetCachedData(Request));
            if (Request.OrderBys != null && Request.OrderBys.Count > 0)
            {
                List<string> sort = new List<string>();
                foreach (KeyValuePair<string, OrderByDirection> orderBy in Request.OrderBys)
                {
                    sort.Add("[" + orderBy.Key + "]" + (orderBy.Value == OrderByDirection.Desc ? " DESC" : " ASC"));
                }
                view.Sort = string.Join(", ", sort.ToArray());
            }

            List<T> list = new List<T>();
            foreach (DataRowView rowView in view)
            {
                T item = new T();
                item.Load(Request.Table, rowView.Row);
                list.Add(item);
            }
            return list;
        }
    }
}
