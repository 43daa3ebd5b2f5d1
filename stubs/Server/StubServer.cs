// Stand-in for the app's web API server: builds, starts and stops the server, alone or in-process.
namespace BraneTro.Server
{
    public sealed class StubServer : IAsyncDisposable
    {
        WebApplication _app;

        StubServer(WebApplication app, ServerData data)
        {
            _app = app;
            Data = data;
            BaseUrl = app.Urls.First().TrimEnd('/');
        }

        public string BaseUrl { get; }
        public ServerData Data { get; }

        public static Task<StubServer> StartAsync(string url = "http://127.0.0.1:0", string seedPath = null) =>
            StartAsync(url, seedPath, quiet: true, args: Array.Empty<string>());

        internal static async Task<StubServer> StartAsync(string url, string seedPath, bool quiet, string[] args)
        {
            var data = ServerData.Load(seedPath);
            return new StubServer(await Run(url, data, quiet, args), data);
        }

        static async Task<WebApplication> Run(string url, ServerData data, bool quiet, string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(StubServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(quiet ? LogLevel.Warning : LogLevel.Information);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.Configure<ConsoleLifetimeOptions>(o => o.SuppressStatusMessages = quiet);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton(data);

            var app = builder.Build();
            app.Use((http, next) => Api.RequireToken(http, () => next(http)));
            // Every area's static XApi.Map(WebApplication) adds its routes.
            foreach (var map in typeof(StubServer).Assembly.GetTypes()
                         .Select(t => t.GetMethod("Map", new[] { typeof(WebApplication) }))
                         .Where(m => m != null && m.IsStatic))
                map.Invoke(null, new object[] { app });

            await app.StartAsync();
            return app;
        }

        /// <summary>Stops answering (connections to BaseUrl are refused) until ResumeAsync; the data is kept.</summary>
        public async Task PauseAsync()
        {
            if (_app == null) return;
            await _app.StopAsync();
            await _app.DisposeAsync();
            _app = null;
        }

        /// <summary>Answers again on the same address with the same data.</summary>
        public async Task ResumeAsync()
        {
            if (_app == null) _app = await Run(BaseUrl, Data, true, Array.Empty<string>());
        }

        internal Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public ValueTask DisposeAsync() => new ValueTask(PauseAsync());
    }
}
