// Stands in for the company cloud (sign-in, platform and sync REST API) that the app reaches in its "Local"
// environment, http://127.0.0.1:8000/. Users, companies, producers (plants, mixes, style, logo), the latest app version
// and the demo project come from seed.json; what the app syncs is kept in memory (and in the --data file if given).
// Request bodies sent gzipped are decompressed; every request is recorded and listed by GET /_standin/requests.
// PUT /_standin/latest_app_version with {app_version, force_update} replaces the seed's answer (tests).
// Options: --urls URL (default http://127.0.0.1:8000), --seed FILE (default seed.json beside the program),
// --data FILE (load and save the synced state), --page-size N (projects pulled per sync round, default 20).
namespace Cloud
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.WebUtilities;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static class CloudServer
    {
        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Start();
            Console.WriteLine("Cloud stand-in listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var config = builder.Configuration;
            if (string.IsNullOrEmpty(config["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:8000");
            }

            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var store = new Store(config["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), config["data"], int.Parse(config["page-size"] ?? "20"));
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                var entry = await Record(store, context);
                await next();
                lock (store.Lock)
                {
                    if (entry != null)
                    {
                        entry["status"] = context.Response.StatusCode;
                    }
                }
            });

            app.MapPost("/backend/api/oauth/token/", (HttpContext c) => Locked(store, () => Token(store, c)));
            app.MapGet("/backend/api/platform/users/me/", (HttpContext c) => Authed(store, c, s => Me(store, s)));
            app.MapPost("/backend/api/platform/device/update/", (HttpContext c) => Authed(store, c, s => Device(store, s, c)));
            app.MapGet("/backend/api/platform/latest_app_version/", (HttpContext c) => Authed(store, c, s => Send(store.Seed["latest_app_version"])));
            app.MapPost("/backend/api/lanvino/v2/sync/request/", (HttpContext c) => Authed(store, c, s => Send(Sync.Request(store, s, Body(c)))));
            app.MapPost("/backend/api/lanvino/v2/sync/response/", (HttpContext c) => Authed(store, c, s =>
            {
                Sync.Respond(store, s, Body(c));
                return Send(JValue.CreateNull());
            }));
            app.MapPost("/backend/api/lanvino/v2/sync/producer/", (HttpContext c) => Authed(store, c, s => Send(Sync.Producers(store, s, Body(c), c.Request.Query))));
            app.MapGet("/api/lanvino/v2/share/{uuid}/", (HttpContext c, string uuid) =>
                Locked(store, () => Share(c, "share", uuid, store.State.Projects.ContainsKey(uuid))));
            app.MapGet("/api/lanvino/v2/share_mix/{uuid}/", (HttpContext c, string uuid) =>
                Locked(store, () => Share(c, "share_mix", uuid, store.HasMix(uuid))));

            app.MapGet("/_standin/requests", () => Locked(store, () => Send(new JArray(store.Requests.Select(r => r.DeepClone())))));
            app.MapDelete("/_standin/requests", () => Locked(store, () =>
            {
                store.Requests.Clear();
                return Results.Ok();
            }));
            app.MapGet("/_standin/state", () => Locked(store, () => Send(JObject.FromObject(store.State))));
            app.MapPut("/_standin/latest_app_version", async (HttpContext c) =>
            {
                var version = JObject.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
                return Locked(store, () =>
                {
                    store.Seed["latest_app_version"] = version;
                    return Results.Ok();
                });
            });
            return app;
        }

        static IResult Send(JToken json, int status = 200)
        {
            return Results.Content((json ?? JValue.CreateNull()).ToString(Formatting.None), "application/json", Encoding.UTF8, status);
        }

        static JObject Error(string error, string description)
        {
            return new JObject { ["error"] = error, ["error_description"] = description };
        }

        static IResult Locked(Store store, Func<IResult> action)
        {
            lock (store.Lock)
            {
                return action();
            }
        }

        static IResult Authed(Store store, HttpContext c, Func<Session, IResult> action)
        {
            lock (store.Lock)
            {
                var session = store.Session(c.Request.Headers.Authorization.ToString());
                return session == null ? Send(new JObject { ["detail"] = "Invalid token." }, 401) : action(session);
            }
        }

        static JObject Body(HttpContext c)
        {
            var text = c.Items["body"] as string;
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        // Reads the body once (gunzipped when Content-Encoding says gzip), keeps it for the handler and records it.
        static async Task<JObject> Record(Store store, HttpContext c)
        {
            var request = c.Request;
            if (request.Path.StartsWithSegments("/_standin"))
            {
                return null;
            }

            var raw = new MemoryStream();
            await request.Body.CopyToAsync(raw);
            var bytes = raw.ToArray();
            var encoding = request.Headers.ContentEncoding.ToString();
            if (encoding.Contains("gzip", StringComparison.OrdinalIgnoreCase) && bytes.Length > 0)
            {
                var plain = new MemoryStream();
                using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                {
                    await gzip.CopyToAsync(plain);
                }

                bytes = plain.ToArray();
                request.Headers.Remove("Content-Encoding");
            }

            request.Body = new MemoryStream(bytes);
            request.ContentLength = bytes.Length;
            var body = Encoding.UTF8.GetString(bytes);
            c.Items["body"] = body;

            string uid = request.Headers["Uid"];
            var entry = new JObject
            {
                ["time"] = DateTime.UtcNow,
                ["method"] = request.Method,
                ["path"] = request.Path.Value,
                ["query"] = request.QueryString.Value,
                ["uid"] = uid,
                ["authorization"] = request.Headers.Authorization.ToString(),
                ["content_encoding"] = encoding,
                ["body"] = body,
            };
            lock (store.Lock)
            {
                store.Requests.Add(entry);
                if (store.Requests.Count > 500)
                {
                    store.Requests.RemoveAt(0);
                }
            }

            Console.WriteLine($"cloud: {request.Method} {request.Path}{request.QueryString} Uid={uid}");
            return entry;
        }

        // POST backend/api/oauth/token/ (form): grant_type=password (username, password) or client_credentials
        // (client_id = device UUID, an anonymous device token).
        static IResult Token(Store store, HttpContext c)
        {
            var form = QueryHelpers.ParseQuery(c.Items["body"] as string);
            string Field(string key) => form.TryGetValue(key, out var value) ? value.ToString() : null;
            var grant = Field("grant_type");
            string userName = null, device = Field("client_id");
            if (grant == "password")
            {
                var user = store.User(Field("username"));
                if (user == null)
                {
                    return Send(Error("invalid_grant", "User does not exist."), 404);
                }

                if ((string)user["password"] != Field("password"))
                {
                    return Send(Error("invalid_grant", "Invalid credentials given."), 400);
                }

                userName = (string)user["username"];
                device = c.Request.Headers["Uid"];
                user["last_login"] = DateTime.UtcNow;
            }
            else if (grant != "client_credentials" || string.IsNullOrEmpty(device))
            {
                return Send(grant == "client_credentials" ? Error("invalid_client", "client_id (the device UUID) is required.")
                    : Error("unsupported_grant_type", "Use password or client_credentials."), 400);
            }

            return Send(new JObject
            {
                ["access_token"] = store.Issue(userName, device),
                ["token_type"] = "Bearer",
                ["expires_in"] = 36000,
                ["refresh_token"] = Guid.NewGuid().ToString("N"),
                ["scope"] = "read write",
            });
        }

        // GET backend/api/platform/users/me/ : RequestLoggedInfoResult. An anonymous token has no user: 403.
        static IResult Me(Store store, Session session)
        {
            if (session.UserName == null)
            {
                return Send(new JObject { ["detail"] = "An anonymous device token has no user." }, 403);
            }

            var user = store.User(session.UserName);
            var account = new JObject();
            foreach (var key in new[] { "username", "first_name", "last_name", "email", "last_login", "date_joined", "roles" })
            {
                account[key] = user[key]?.DeepClone();
            }

            return Send(new JObject
            {
                ["uuid"] = user["uuid"],
                ["user"] = account,
                ["platform_company"] = store.Company((string)user["company_uuid"])?.DeepClone(),
                ["avatar"] = user["avatar"],
                ["web_access"] = (bool?)user["web_access"] ?? false,
                ["timezone"] = user["timezone"],
            });
        }

        // POST backend/api/platform/device/update/ : DeviceApp, recorded under the device's Uid.
        static IResult Device(Store store, Session session, HttpContext c)
        {
            string uid = c.Request.Headers["Uid"];
            uid ??= session.Device ?? "unknown";
            store.State.Devices[uid] = new JObject
            {
                ["device_uuid"] = uid,
                ["username"] = session.UserName,
                ["updated_at"] = DateTime.UtcNow,
                ["device_app"] = Body(c),
            };
            store.Save();
            return Results.Text("ok");
        }

        // GET api/lanvino/v2/share[_mix]/{uuid}/?device_uuid=..[&is_valid]: "1"/"0"; without is_valid, the app link.
        static IResult Share(HttpContext c, string kind, string uuid, bool stored)
        {
            if (c.Request.Query.ContainsKey("is_valid"))
            {
                return Results.Text(stored ? "1" : "0");
            }

            return stored ? Results.Redirect($"lanvino://{kind}/{uuid}") : Results.NotFound();
        }
    }
}
