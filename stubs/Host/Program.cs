// Stands in for the phone platform: starts the app (and, with no server given, the web API stand-in in this
// process), then reads commands from standard input, one a line, and prints the screen after each.
namespace BraneTro.Host
{
    public static class Program
    {
        const string Usage = "usage: BraneTro.Host [--phone|--tablet] [--server URL] [--data DIR] [--app-type \"Namespace.Type, Assembly\"]";

        public static async Task<int> Main(string[] args)
        {
            var options = new HostOptions { ServerUrl = Environment.GetEnvironmentVariable(HostSession.ServerVariable) };
            for (var i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
                switch (args[i])
                {
                    case "--phone": options.Phone = true; break;
                    case "--tablet": options.Phone = false; break;
                    case "--server": options.ServerUrl = Value(); break;
                    case "--data": options.DataFolder = Value(); break;
                    case "--app-type": options.AppType = Value(); break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            if (string.IsNullOrEmpty(options.ServerUrl))
                options.ServerUrl = null;

            HostSession started;
            try
            {
                // An exception while the app starts ends the host with exit code 1 and a one-line
                // message, where a device would show the app crashing.
                started = await HostSession.StartAsync(options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"The app could not start: {e.GetType().Name}: {e.Message}");
                return 1;
            }
            await using var session = started;
            Console.WriteLine($"BraneTro host: {(options.Phone ? "phone" : "tablet")}, server {session.ServerUrl}{(session.Server != null ? " (stand-in)" : "")}, data {session.DataFolder}");
            Console.WriteLine($"commands: {Commands.List}");
            Console.Write(session.Screen);
            var echo = Console.IsInputRedirected;
            string line;
            while (!session.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (echo)
                    Console.WriteLine("> " + line);
                Console.Write(session.Run(line));
            }
            return 0;
        }
    }
}
