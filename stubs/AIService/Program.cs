// Stand-in for the AI services that the Production scene runs every 300 s with
// "<connection string> <expiObjects hash> <plcOpcUaNodes hash>": checks both hashes against the
// XML files beside it, counts the PlcOpcUaNodes rows through the connection string and prints one
// summary line; a mismatch or a database failure goes to stderr.
using ExpiCore.Serialization;
using MySqlConnector;
using System;
using System.IO;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("AI service: expected <connection string> <expiObjects hash> <plcOpcUaNodes hash>");
            return 1;
        }
        foreach (var (file, hash) in new[] { ("expiObjects.xml", args[1]), ("plcOpcUaNodes.xml", args[2]) })
        {
            var path = Path.Combine(AppContext.BaseDirectory, file);
            if (!File.Exists(path) || HashService.Instance.ComputeHashCode(File.ReadAllText(path)) != hash)
            {
                Console.Error.WriteLine($"AI service: {file} does not match its hash");
                return 1;
            }
        }
        try
        {
            using (var db = new MySqlConnection(args[0]))
            {
                db.Open();
                var rows = new MySqlCommand("SELECT COUNT(*) FROM PlcOpcUaNodes", db).ExecuteScalar();
                Console.WriteLine($"AI service: data checked, {rows} PLC OPC UA nodes");
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("AI service: database failed: " + e.Message);
            return 1;
        }
    }
}
