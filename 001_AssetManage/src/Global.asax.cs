using System;
using System.Web;
using Mono.Data.Sqlite;

namespace AssetManage
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // The expense SQL is written for Access: give SQLite its Now() once for the whole application.
            SqliteFunction.RegisterFunction(typeof(NowFunction));
        }
    }

    [SqliteFunction(Name = "Now", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class NowFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now;
        }
    }
}
