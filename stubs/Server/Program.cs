// Stands in for the app's backend server: the mobile Web API (Routes), its storage (Store), the
// messaging hub that tells devices of server-side changes (MobileHub) and the outside services the
// app calls by URL (Outside). Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Settings: --urls (default http://127.0.0.1:5080); SELVEDEX_SERVER_DATA, the data folder (default:
// the folder "data" beside the binary); SELVEDEX_SERVER_STORE, where what the app sends is kept
// (default: "store" in the data folder).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Common.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Selvedex.Server;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");

var dataDir = Environment.GetEnvironmentVariable("SELVEDEX_SERVER_DATA");
var storeDir = Environment.GetEnvironmentVariable("SELVEDEX_SERVER_STORE");
var store = new Store(string.IsNullOrWhiteSpace(dataDir) ? Path.Combine(AppContext.BaseDirectory, "data") : dataDir,
                      string.IsNullOrWhiteSpace(storeDir) ? null : storeDir);

builder.Services.ConfigureHttpJsonOptions(o => Store.CreateJsonOptions(o.SerializerOptions));
builder.Services.AddSignalR();
builder.Services.AddSingleton(store);

var app = builder.Build();
// The hub, like the API, takes only tokens issued by GetMobileToken.
app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments(MobileHub.Path) && store.ReadToken(MobileHub.Token(context)) == null)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next(context);
});
Routes.Map(app, store, app.Services.GetRequiredService<IHubContext<MobileHub, IMobileHubClient>>());
Outside.Map(app, store);
app.MapHub<MobileHub>(MobileHub.Path);
Console.WriteLine($"Selvedex server stand-in, data folder {store.DataDir}");
app.Run();

namespace Selvedex.Server
{
    /// <summary>
    /// The messaging hub at "/LanraVel.Server.Messaging" + "/mob/mobileHub". The app only listens:
    /// each connection joins its device's group, and the routes send to it.
    /// </summary>
    public class MobileHub : Hub<IMobileHubClient>
    {
        public const string Path = "/LanraVel.Server.Messaging/mob/mobileHub";

        private static readonly ConcurrentDictionary<string, string> Connections = new ConcurrentDictionary<string, string>();
        private readonly Store _store;

        public MobileHub(Store store)
        {
            _store = store;
        }

        public static string DeviceGroup(string deviceUid) => "device:" + deviceUid;

        public static IReadOnlyList<string> ConnectionsOf(string deviceUid) =>
            Connections.Where(c => c.Value == deviceUid).Select(c => c.Key).ToList();

        /// <summary>
        /// The bearer token of a request: the Authorization header, or access_token in the query
        /// as browsers send it to hubs.
        /// </summary>
        public static string Token(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return header.Substring(7).Trim();
            var query = context.Request.Query["access_token"].ToString();
            return query.Length > 0 ? query : null;
        }

        public override async Task OnConnectedAsync()
        {
            var caller = _store.ReadToken(Token(Context.GetHttpContext()));
            if (caller == null)
            {
                Context.Abort();
                return;
            }
            Connections[Context.ConnectionId] = caller.DeviceUid;
            await Groups.AddToGroupAsync(Context.ConnectionId, DeviceGroup(caller.DeviceUid));
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            Connections.TryRemove(Context.ConnectionId, out _);
            return base.OnDisconnectedAsync(exception);
        }
    }
}
