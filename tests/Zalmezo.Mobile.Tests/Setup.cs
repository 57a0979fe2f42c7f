using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Xamarin.Essentials;
using Zalmezo.Mobile.Helper;
using Zalmezo.Mobile.Notification;
using Zalmezo.WebApi;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalmezo.Mobile.Tests
{
    /// <summary>
    /// The test process as the phone runs the app: Mono's principal policy, a data folder of its
    /// own, and the server stand-in on 127.0.0.1, which the app's settings point at.
    /// </summary>
    public static class Setup
    {
        public static string DataFolder { get; private set; }

        public static string BaseUrl { get; private set; }

        public static Store Store { get; private set; }

        [ModuleInitializer]
        public static void Initialize()
        {
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.UnauthenticatedPrincipal);
            DataFolder = Path.Combine(Path.GetTempPath(), "zalmezo-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            BaseUrl = $"http://127.0.0.1:{FreePort()}/";
            Environment.SetEnvironmentVariable("ZALMEZO_BASE_URL", BaseUrl);
            Environment.SetEnvironmentVariable("ZALMEZO_NOTIFICATIONS_URL", BaseUrl);
            WebApplication server = WebApiServer.Build(new[] { "--urls", BaseUrl });
            server.StartAsync().Wait();
            Store = server.Services.GetRequiredService<Store>();
        }

        /// <summary>
        /// A new start of the app on the phone stand-in, from a clean state unless told to keep it.
        /// </summary>
        public static Phone.Phone Start(out string screen, bool reset = true)
        {
            if (reset)
            {
                Reset();
            }
            Phone.Phone phone = new Phone.Phone();
            screen = phone.Start();
            return phone;
        }

        public static Phone.Phone SignIn(string username, string password, out string screen)
        {
            Phone.Phone phone = Start(out screen);
            phone.Do("type usernameEntry " + username);
            phone.Do("type passwordEntry " + password);
            screen = phone.Do("tap Entra");
            return phone;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A server on 127.0.0.1 that answers every request with the given status and body.
        /// </summary>
        public static async Task<(WebApplication Server, string Url)> Canned(int status, string body)
        {
            string url = $"http://127.0.0.1:{FreePort()}/";
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            WebApplication server = builder.Build();
            server.Urls.Add(url);
            server.Run(async context =>
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(body);
            });
            await server.StartAsync();
            return (server, url);
        }

        /// <summary>
        /// The server's data and sessions as at start, no user stored, no notification data.
        /// </summary>
        public static void Reset()
        {
            Store fresh = new Store(Path.Combine(AppContext.BaseDirectory, "data.json"), Store.TokenLifetime);
            Store.Authorizations.Clear();
            Store.Authorizations.AddRange(fresh.Authorizations);
            Store.Sessions.Clear();
            Store.Devices.Clear();
            Store.NotificationEvents.Clear();
            Store.Logs.Clear();
            new ZalmezoUsersService().DeleteUsersAsync().Wait();
            NotificationsUtils.ClearNotificationsData();
            Connectivity.AirplaneMode = false;
        }
    }
}
