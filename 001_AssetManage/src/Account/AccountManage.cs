using System;
using System.Configuration;
using System.Data.Common;

namespace AssetManage.Web.Account
{
    public static class AccountManage
    {
        // The balance of an account is the sum of the expenses in its own table (the table is named after the account).
        // A name that is not in [Accounts] has no table and so no balance.
        public static decimal GetBalance(string account)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["AssetManage"];
            using (DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM [Accounts] WHERE [Name] = @Name";
                DbParameter name = command.CreateParameter();
                name.ParameterName = "@Name";
                name.Value = account ?? String.Empty;
                command.Parameters.Add(name);
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                {
                    return 0;
                }

                command.Parameters.Clear();
                command.CommandText = "SELECT SUM([Expense]) FROM [" + account.Replace("]", "]]") + "]";
                object sum = command.ExecuteScalar();
                return sum == null || sum is DBNull ? 0 : Convert.ToDecimal(sum);
            }
        }
    }
}
