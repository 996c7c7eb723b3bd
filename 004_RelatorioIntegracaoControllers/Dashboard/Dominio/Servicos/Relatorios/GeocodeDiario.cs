/*
 * Returns the street address for a pair of integer coordinates, reusing a result stored for the
 * same day and coordinates. On a hit it only raises that row's request count. On a miss it calls
 * the reverse geocoder and stores the answer with a count of 1. Executar binds its arguments by
 * position as @p0, @p1, and so on.
 */
using System;
using System.Data;
using System.Data.Entity;
using Geocodificacao;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    // The address of some coordinates (millionths of a degree) for the GetAddress actions: asked of the reverse
    // geocoding once a day per coordinates, remembered with a count of the day's requests in RequisicoesGeocodeDiarias.
    public static class GeocodeDiario
    {
        public static string Endereco(DbContext contexto, int latitude, int longitude)
        {
            var conexao = contexto.Database.Connection;
            // The connection is opened only if it was closed, and closed only if it was opened
            // here, so a caller that already holds it open keeps it open.
            var abrir = conexao.State != ConnectionState.Open;
            if (abrir) conexao.Open();
            try
            {
                // The order DIA, LATITUDE, LONGITUDE must match @p0..@p2 in onde, because Executar
                // names parameters by array index.
                var chave = new object[] { DateTime.Today, latitude, longitude };
                const string onde = " WHERE DIA = @p0 AND LATITUDE = @p1 AND LONGITUDE = @p2";
                var endereco = Executar(conexao, "SELECT ENDERECO FROM RequisicoesGeocodeDiarias" + onde, chave) as string;
                if (endereco != null)
                {
                    Executar(conexao, "UPDATE RequisicoesGeocodeDiarias SET QUANTIDADE = QUANTIDADE + 1" + onde, chave);
                    return endereco;
                }
                endereco = GeocodificadorReverso.Endereco(latitude, longitude);
                Executar(conexao, "INSERT INTO RequisicoesGeocodeDiarias (DIA, LATITUDE, LONGITUDE, ENDERECO, QUANTIDADE) VALUES (@p0, @p1, @p2, @p3, 1)",
                    DateTime.Today, latitude, longitude, endereco);
                return endereco;
            }
            finally
            {
                if (abrir) conexao.Close();
            }
        }

        private static object Executar(System.Data.Common.DbConnection conexao, string sql, params object[] valores)
        {
            using (var cmd = conexao.CreateCommand())
            {
                cmd.CommandText = sql;
                for (var i = 0; i < valores.Length; i++)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = valores[i];
                    cmd.Parameters.Add(p);
                }
                // ExecuteScalar gives the first column of the first row, or null when the SELECT
                // finds no row. For the UPDATE and INSERT the result is ignored.
                return cmd.ExecuteScalar();
            }
        }
    }
}
