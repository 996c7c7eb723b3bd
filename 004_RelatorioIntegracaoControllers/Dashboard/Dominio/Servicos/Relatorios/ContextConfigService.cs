using System;
using System.Data.Entity;
using Dashboard.Contexto.Data;
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Builds a context on the database a dashboard names as "host,database,user,password[,port]";
    // a part left out stays empty, and only opening that connection fails.
    public class ContextConfigService
    {
        public DbContext ConfigMySql(string mysql)
        {
            var p = (mysql + ",,,,").Split(',');
            var cs = new MySqlConnectionStringBuilder { Server = p[0], Database = p[1], UserID = p[2], Password = p[3], SslMode = MySqlSslMode.None };
            if (p[4] != "") cs.Port = Convert.ToUInt32(p[4]);
            return new ContextEntity(new MySqlConnection(cs.ConnectionString));
        }

        public DbContext ConfigFirebird(string firebird)
        {
            var p = (firebird + ",,,,").Split(',');
            var cs = new FbConnectionStringBuilder { DataSource = p[0], Database = p[1], UserID = p[2], Password = p[3], Charset = "UTF8" };
            if (p[4] != "") cs.Port = Convert.ToInt32(p[4]);
            // FbConnection refuses a string without host and database: the connection is then left without one.
            return new ContextEntity(p[0] == "" || p[1] == "" ? new FbConnection() : new FbConnection(cs.ConnectionString));
        }
    }
}
