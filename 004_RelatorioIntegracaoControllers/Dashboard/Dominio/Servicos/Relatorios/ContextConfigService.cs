using System;
using System.Data.Entity;
using Dashboard.Contexto.Data;
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // Builds a context on the database a dashboard names as "host,database,user,password[,port]".
    public class ContextConfigService
    {
        public DbContext ConfigMySql(string mysql)
        {
            var p = mysql.Split(',');
            var cs = new MySqlConnectionStringBuilder { Server = p[0], Database = p[1], UserID = p[2], Password = p[3], SslMode = MySqlSslMode.None };
            if (p.Length > 4) cs.Port = Convert.ToUInt32(p[4]);
            return new ContextEntity(new MySqlConnection(cs.ConnectionString));
        }

        public DbContext ConfigFirebird(string firebird)
        {
            var p = firebird.Split(',');
            var cs = new FbConnectionStringBuilder { DataSource = p[0], Database = p[1], UserID = p[2], Password = p[3], Charset = "UTF8" };
            if (p.Length > 4) cs.Port = Convert.ToInt32(p[4]);
            return new ContextEntity(new FbConnection(cs.ConnectionString));
        }
    }
}
