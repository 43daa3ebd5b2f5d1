// Stand-in for the app's web API server: runs it alone until stopped (dotnet run -- --urls http://127.0.0.1:5080).
namespace BraneTro.Server
{
    internal static class Program
    {
        public static async Task Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
                else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
            }
            await using var server = await StubServer.StartAsync(url.Split(';')[0], null, quiet: false, args);
            Console.WriteLine($"BraneTro stub server on {server.BaseUrl} (API base {server.BaseUrl}/api), seed {ServerData.DefaultSeedPath}");
            await server.WaitForShutdownAsync();
        }
    }
}
