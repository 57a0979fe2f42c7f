// Stand-in for the company WebApi server: the routes that the app calls, relative to its base
// URL, each request written as one line (method, path, status).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zalmezo.Mobile.Helper;
using static Zalmezo.Mobile.Helper.ZalmezoConsts;

namespace Zalmezo.WebApi
{
    public static class WebApiServer
    {
        public class LogoutRequest
        {
            public Guid refresh_token { get; set; }
        }

        /// <summary>
        /// The server, with its data from data.json and an access token lifetime from the setting
        /// TokenLifetimeSeconds (one hour by default).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            TimeSpan lifetime = TimeSpan.FromSeconds(builder.Configuration.GetValue("TokenLifetimeSeconds", 3600));
            builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "data.json"), lifetime));
            WebApplication app = builder.Build();
            Store store = app.Services.GetRequiredService<Store>();

            app.Use(async (context, next) =>
            {
                try
                {
                    if (context.Request.Path.StartsWithSegments("/api") && !context.Request.Path.StartsWithSegments("/api/Webhooks"))
                    {
                        Session session;
                        lock (store)
                        {
                            session = store.Authorize(context.Request.Headers["authorization"]);
                        }
                        if (session == null)
                        {
                            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                            return;
                        }
                        context.Items[nameof(Session)] = session;
                    }
                    await next();
                }
                finally
                {
                    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} {context.Response.StatusCode}");
                }
            });

            app.MapPost("token", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                lock (store)
                {
                    Session session = null;
                    if (form["grant_type"] == "password")
                    {
                        User user = store.Users.FirstOrDefault(u => u.username == form["username"] && u.password == form["password"]);
                        session = user == null ? null : store.Open(user);
                    }
                    else if (form["grant_type"] == "refresh_token" && Guid.TryParse(form["refresh_token"], out Guid refreshToken))
                    {
                        Session old = store.Live(refreshToken);
                        if (old != null)
                        {
                            old.Ended = true;
                            session = store.Open(old.User);
                        }
                    }
                    if (session == null)
                    {
                        return Results.BadRequest(new { error = "invalid_grant" });
                    }
                    User u = session.User;
                    return Results.Ok(new
                    {
                        access_token = session.AccessToken,
                        token_type = "bearer",
                        expires_in = (int)store.TokenLifetime.TotalSeconds,
                        refresh_token = session.RefreshToken,
                        u.id,
                        u.kbs_guid,
                        u.username,
                        u.fullname,
                        u.language,
                        u.dateformat,
                        u.timeformat,
                        u.email
                    });
                }
            });

            app.MapPost("api/KbsGeneric/Logout", (LogoutRequest body) =>
            {
                lock (store)
                {
                    Session session = store.Live(body.refresh_token);
                    if (session != null)
                    {
                        session.Ended = true;
                    }
                }
                return Results.Ok();
            });

            app.MapGet("api/Tab_Utenti_Dispositivi/RegisterDevice", (Guid deviceGuid, HttpContext context) =>
            {
                lock (store)
                {
                    store.Devices[deviceGuid] = ((Session)context.Items[nameof(Session)]).User;
                }
                return Results.Ok(true);
            });

            app.MapGet("api/Tab_Utenti_Dispositivi/UnregisterDevice", (Guid deviceGuid) =>
            {
                lock (store)
                {
                    return Results.Ok(store.Devices.Remove(deviceGuid));
                }
            });

            foreach (string kind in new[] { ZalmezoControllerMethodSetNotificationsDisplayed, ZalmezoControllerMethodSetNotificationsClicked })
            {
                app.MapPost("api/Webhooks/" + kind, (List<NotificationEvent> events) =>
                {
                    lock (store)
                    {
                        events.ForEach(e => e.Kind = kind);
                        store.NotificationEvents.AddRange(events);
                    }
                    return Results.Ok();
                });
            }

            app.MapPost("api/Bon_Sic_DocumentiAutorizzazioni/Page", (ZalmezoFilterParameters parameters) =>
            {
                lock (store)
                {
                    try
                    {
                        return Results.Ok(store.Page(parameters));
                    }
                    catch (ArgumentException exception)
                    {
                        return Results.BadRequest(exception.Message);
                    }
                }
            });

            app.MapGet("api/Bon_Sic_DocumentiAutorizzazioni/GetRecord", (Guid kbs_Guid) =>
            {
                lock (store)
                {
                    ZalmezoAuthorizations record = store.Authorizations.FirstOrDefault(r => r.Kbs_Guid == kbs_Guid);
                    return record == null ? Results.NotFound() : Results.Ok(Store.Answer(record));
                }
            });

            app.MapPost("api/Bon_Sic_DocumentiAutorizzazioni/ExecuteWorkflow", (int actionId, ZalmezoAuthorizations body) =>
            {
                lock (store)
                {
                    ZalmezoAuthorizations record = store.Authorizations.FirstOrDefault(r => r.Kbs_Guid == body.Kbs_Guid);
                    if (record == null)
                    {
                        return Results.NotFound();
                    }
                    var action = Store.WorkflowActions().FirstOrDefault(a => a.Id == actionId);
                    if (action.Id == 0 || action.Source != record.ModStateId)
                    {
                        return Results.BadRequest("action " + actionId + " does not apply to state " + record.ModStateId);
                    }
                    record.ModStateId = action.Target;
                    if (action.Target == (int)ZalmezoAuthorizationsWorkflowStates.State_2_AuthorizationApproved || action.Target == (int)ZalmezoAuthorizationsWorkflowStates.State_3_AuthorizationRefused)
                    {
                        record.DataAutorizzazione = DateTime.Now;
                    }
                    return Results.Ok(Store.Answer(record));
                }
            });

            app.MapPost("api/Kbs_EventLogs/InsertListLog", (List<ZalmezoLogs> logs) =>
            {
                lock (store)
                {
                    store.Logs.AddRange(logs);
                }
                return Results.Ok();
            });

            return app;
        }
    }
}
