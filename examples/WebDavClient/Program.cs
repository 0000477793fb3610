using System;
using System.IO;
using System.Threading.Tasks;
using App.Versioning;
using GalsaZa.WebDAV.Client;

// Prints the listing of a WebDAV folder.
// Usage: dotnet run --project examples/WebDavClient -- <folder URL> [licence file]
internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("Usage: WebDavClient <folder URL> [licence file]");
            return 2;
        }
        string license = args.Length > 1 ? File.ReadAllText(args[1]) : null;
        using (WebDavSession session = new WebDavSession(license))
        {
            ResponseBase listing = await session.GetPropertiesAsync(new Uri(args[0]), Depth.One);
            foreach (ResponseEntry entry in listing.Responses)
            {
                foreach (ItemInfo item in entry.PropStats)
                {
                    if (item.GetStatus().IsSuccess())
                    {
                        Console.WriteLine("{0,-6} {1,10} {2:u} {3}", item.GetItemType(), item.GetContentLength(), item.GetLastModified(), entry.GetLocation());
                    }
                }
            }
        }
        return 0;
    }
}
