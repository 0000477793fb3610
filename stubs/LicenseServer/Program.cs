// Runs the licence-server stand-in (RefusingLicenseServer, which always refuses) on its own, on
// 127.0.0.1:<port> until stopped: dotnet run --project stubs/LicenseServer -- <port>
using System;
using System.Threading;
using GalsaZa.Stubs.LicenseServer;

using RefusingLicenseServer server = new RefusingLicenseServer(int.Parse(args[0]));
Console.WriteLine($"Refusing licence server on {server.Url}");
Thread.Sleep(Timeout.Infinite);
