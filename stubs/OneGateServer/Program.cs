// Stand-in for the tenant resolver and the OneGate sign-in service: one small HTTP server on
// 127.0.0.1 that answers both, from the tenants in tenants.json. Not the real services.
//   dotnet run --project stubs/OneGateServer -- [--port 8650] [--tenants path/to/tenants.json]
namespace OneGateServer;

public static class Program
{
    public static void Main(string[] args)
    {
        var port = 8650;
        var tenants = Path.Combine(AppContext.BaseDirectory, "tenants.json");
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--tenants") tenants = args[i + 1];
        }
        using var server = new StubServer(tenants);
        server.Start(port);
        Console.WriteLine($"Listening on {server.BaseUrl}; the login program takes --common-service {server.BaseUrl}");
        Thread.Sleep(Timeout.Infinite);
    }
}
