/*
 * Creates a separate AppDomain, builds the TrendsArchive type inside it and works through the
 * returned proxy. It calls Init first, then queries the scheme for the folder in args[0],
 * optionally reads one trend into the file args[2], and calls Done last.
 */
using System;
using System.IO;
using TrendsArchiveAccess;

// Does the host's part: loads the library in an AppDomain of its own and calls it.
class Program
{
    static void Main(string[] args)
    {
        AppDomain domain = AppDomain.CreateDomain("TrendsArchive");
        // The single proxy is cast to both interfaces, so the type must implement both of them.
        object instance = domain.CreateInstanceAndUnwrap("TrendsArchive", "TrendsArchive.TrendsArchive");
        ITrendsArchive archive = (ITrendsArchive)instance;
        ((ITrendsArchiveControl)instance).Init();

        string scheme;
        Console.WriteLine("GetArchiveScheme: " + archive.GetArchiveScheme(args[0], out scheme));
        Console.WriteLine(scheme);

        // A trend read needs a trend id in args[1] and an output path in args[2]; otherwise only
        // the scheme is printed.
        if (args.Length >= 3)
        {
            byte[] data;
            bool result = archive.GetTrendData(args[0], args[1], out data);
            Console.WriteLine("GetTrendData: " + result);
            if (result)
            {
                File.WriteAllBytes(args[2], data);
            }
        }

        ((ITrendsArchiveControl)instance).Done();
    }
}
