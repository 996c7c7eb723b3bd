/*
 * Runs the Northwind business objects end to end against a SQLite file. The path is made absolute
 * and stored as DataDirectory, and the schema script runs only when the file does not exist yet. A
 * territory given on the command line is saved if its ID is free. Every territory is then loaded
 * and printed as a table, and the first one is written as XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Catalyst;
using Mono.Data.Sqlite;
using NorthwindBusinessObjects;

namespace NorthwindExample
{
    /// <summary>
    /// The libraries' example: makes the database from Northwind.sql when the file does not
    /// exist, saves the territory given on the command line, lists every territory and prints
    /// the first one as XML.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // One argument only lists; four also save a territory; any other count prints usage
            // and exits with 2.
            if (args.Length != 1 && args.Length != 4)
            {
                Console.Error.WriteLine("usage: NorthwindExample.exe DATABASE_FILE [TERRITORY_ID DESCRIPTION REGION]");
                return 2;
            }

            string file = Path.GetFullPath(args[0]);
            // Stored before any query runs, so later data access in this domain can read it.
            AppDomain.CurrentDomain.SetData("DataDirectory", file);
            if (!File.Exists(file))
            {
                // Opening a connection to a missing SQLite file creates it, and the whole script
                // then runs as one command.
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
                {
                    connection.Open();
                    // The script is read from DAL beside the executable, not from the working
                    // directory.
                    string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DAL", "Northwind.sql"));
                    new SqliteCommand(script, connection).ExecuteNonQuery();
                }
                Console.WriteLine("Made {0} from Northwind.sql", file);
            }

            if (args.Length == 4)
            {
                // Looking the ID up first reports an existing territory instead of inserting it a
                // second time.
                if (Tools.Data.GetInObjects(Northwind.DAL.Territory.Schema, "TerritoryID", Tools.Data.CreateWhere("TerritoryID", args[1])).Length > 0)
                {
                    Console.WriteLine("Territory {0} is already saved", args[1]);
                }
                else
                {
                    Territory territory = new Territory();
                    territory.SetValue(Territory.MappingNames.Id, args[1]);
                    territory.SetValue(Territory.MappingNames.Decription, args[2]);
                    // Parsed by name ignoring case, or by number, for example "northern" or "3";
                    // an unknown name throws.
                    territory.SetValue(Territory.MappingNames.Region, Enum.Parse(typeof(Region), args[3], true));
                    // The current OS user name is passed to Save.
                    territory.Save(Environment.UserName);
                    Console.WriteLine("Saved territory {0}", args[1]);
                }
            }

            TerritoryCollection territories = new TerritoryCollection().LoadAll();
            Console.WriteLine("{0,-8} {1,-24} {2}", "Id", "Description", "Region");
            foreach (Territory territory in territories)
            {
                Console.WriteLine("{0,-8} {1,-24} {2}", territory.Id, territory.Description, territory.Region);
            }

            // Skipped on an empty table, since territories[0] would throw.
            if (territories.Count > 0)
            {
                using (XmlWriter writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                {
                    // Indent and OmitXmlDeclaration leave just the indented element on the
                    // console.
                    new XmlSerializer(typeof(Territory)).Serialize(writer, territories[0]);
                }
                Console.WriteLine();
            }
            return 0;
        }
    }
}
