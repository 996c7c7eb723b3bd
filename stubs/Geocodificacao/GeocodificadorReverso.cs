// Stand-in for the reverse-geocoding web service behind the reports' GetAddress/getAddress actions (no machine
// here can reach it). It answers with the address of the place nearest to the coordinates (great-circle distance)
// in a small table of places on this machine: Lugares.csv beside this file, embedded in the assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Geocodificacao
{
    public static class GeocodificadorReverso
    {
        private static readonly Lazy<List<Tuple<double, double, string>>> lugares = new Lazy<List<Tuple<double, double, string>>>(Carregar);

        // latitude and longitude in millionths of a degree, as the GetAddress actions receive them
        // (e.g. -23550300, -46633900); the address of the nearest place in the table.
        public static string Endereco(int latitude, int longitude)
        {
            double lat = latitude / 1e6, lng = longitude / 1e6;
            return lugares.Value.OrderBy(l => Distancia(lat, lng, l.Item1, l.Item2)).Select(l => l.Item3).FirstOrDefault();
        }

        private static double Distancia(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        // One place a line: latitude;longitude;address (degrees); lines starting with # are comments.
        private static List<Tuple<double, double, string>> Carregar()
        {
            using (var leitor = new StreamReader(typeof(GeocodificadorReverso).Assembly.GetManifestResourceStream("Geocodificacao.Lugares.csv")))
                return leitor.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#"))
                    .Select(l => l.Split(new[] { ';' }, 3))
                    .Select(c => Tuple.Create(double.Parse(c[0], CultureInfo.InvariantCulture), double.Parse(c[1], CultureInfo.InvariantCulture), c[2]))
                    .ToList();
        }
    }
}
