// Stand-in for the game's backend on one Kestrel port: api-info, the account service (/v1/auth/*), the install
// ping and the game server's WebSocket on "/". Tests build it in-process with Start; Program runs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class StandIn
    {
        public WebApplication app;
        public Accounts accounts;
        public GameServer game;
        /// <summary>Installs reported by the install ping: (device id, market, app key).</summary>
        public readonly List<string[]> installs = new List<string[]>();

        /// <summary>The address clients use, e.g. http://127.0.0.1:5080.</summary>
        public string Url => app.Urls.First();

        public static async Task<StandIn> Start(Settings settings)
        {
            var s = new StandIn();
            s.accounts = new Accounts();
            s.game = new GameServer(s.accounts, GameData.Load(settings.catalogPath), settings);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls("http://127.0.0.1:" + settings.port);
            var app = s.app = builder.Build();
            app.UseWebSockets();

            // api-info: MainApi.Initialize reads minVersion (and handler); the fixed fallback address serves the same.
            RequestDelegate apiInfo = ctx => json(ctx, 200, new { minVersion = settings.minVersion, handler = "ws" });
            app.MapGet("/extension/api-info", apiInfo);
            app.MapGet("/static/misc/norvenex.json", apiInfo);

            account(app, "sign-up", (req) =>
            {
                var a = s.accounts.SignUp();
                Console.WriteLine("[server] signed up " + a.userId);
                return new { a.userId, a.password, a.loginToken, newUser = true };
            });
            account(app, "get-login-token", (req) => new { loginToken = s.accounts.GetLoginToken((string)req["userId"], (string)req["password"]) });
            account(app, "get-profile", (req) => s.accounts.GetProfile((string)req["userId"]));
            account(app, "logout", (req) =>
            {
                s.accounts.Logout((string)req["userId"], (string)req["loginToken"]);
                return "OK";
            });
            account(app, "link-email", (req) => s.accounts.LinkEmail((string)req["userId"], (string)req["loginToken"], (string)req["email"]));
            account(app, "verify-email", (req) => s.accounts.VerifyEmail((string)req["userId"], (string)req["token"]));
            account(app, "link-telegram", (req) => new { url = s.Url + "/v1/auth/telegram?token=" + s.accounts.TelegramPage((string)req["userId"], (string)req["loginToken"]) });
            account(app, "check-recovery", (req) => s.accounts.CheckRecovery((string)req["userId"], (string)req["email"], (string)req["telegramUsername"]));
            account(app, "request-recovery", (req) => s.accounts.RequestRecovery((string)req["userId"], (string)req["method"]));
            account(app, "request-sso-login", (req) =>
            {
                var token = s.accounts.TelegramPage(null, null);
                return new { url = s.Url + "/v1/auth/telegram?token=" + token, ssoToken = token };
            });
            account(app, "prepare-sso-login", (req) => s.accounts.PrepareSsoLogin((string)req["ssoToken"]));
            // The Telegram sign-in page a link or SSO url opens: the browser brings the Telegram user's name.
            app.MapGet("/v1/auth/telegram", ctx =>
            {
                s.accounts.TelegramSignIn(ctx.Request.Query["token"], ctx.Request.Query["username"]);
                return ctx.Response.WriteAsync("OK");
            });

            // DownloadSubmit's first-run ping: a 32-character key, then "id;market;app" (each base64) recoded with it.
            app.MapPost("/notification/submit_user/", async ctx =>
            {
                var ms = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(ms);
                var body = ms.ToArray();
                var key = body.Take(32).ToList();
                var data = body.Skip(32).ToArray();
                DownloadSubmit.recode(data, key);
                var fields = Encoding.UTF8.GetString(data).Split(';').Select(x => Encoding.UTF8.GetString(Convert.FromBase64String(x))).ToArray();
                lock (s.installs) s.installs.Add(fields);
                Console.WriteLine("[server] install of " + fields[0]);
                await ctx.Response.WriteAsync("OK");
            });

            app.Map("/", async ctx =>
            {
                if (!ctx.WebSockets.IsWebSocketRequest)
                {
                    ctx.Response.StatusCode = 400;
                    return;
                }
                await s.game.Serve(await ctx.WebSockets.AcceptWebSocketAsync());
            });

            await app.StartAsync();
            Console.WriteLine("[server] listening on " + s.Url);
            return s;
        }

        /// <summary>Stops at once: open game sockets are cut, not waited for.</summary>
        public Task Stop() => app.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);

        static Task json(HttpContext ctx, int status, object body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync(JsonConvert.SerializeObject(body));
        }

        /// <summary>POST /v1/auth/{name} with a JSON body; an AccountError answers with its status and {code, detail, message}.</summary>
        static void account(WebApplication app, string name, Func<JObject, object> handler)
        {
            app.MapPost("/v1/auth/" + name, async ctx =>
            {
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                try
                {
                    await json(ctx, 200, handler(string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body)));
                }
                catch (AccountError e)
                {
                    await json(ctx, e.status, new { code = e.status, e.detail, message = e.Message });
                }
            });
        }
    }
}
