// Stand-in for the app's Web API (the real server can't be had here): every route that
// ApiServices calls, with its state in memory. The trained classifier is replaced by a grade
// worked out from the photo's pixels: the trash level is the share of dark pixels.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace ApiServer
{
    /// <summary>
    /// Serves the app's routes from a single in-memory ServerState. Register stores an email's
    /// password once, if it matches its confirmation. /Token checks a form password against that
    /// entry and hands out a random bearer token. A middleware answers 401 to every route except
    /// those two and /api/Authorization unless the request carries a known token. Uploaded photos
    /// are filed under the part of their name before the first underscore. CottonCategory grades a
    /// container's photos in ordinal name order and grades the whole by their mean level. Posted
    /// cotton fields and backups are read back per user, while corrected answers are only queued.
    /// </summary>
    public record Account(string Email, string Password, string ConfirmPassword);
    public record CottonField(string User, string Supplier, string CottonType);
    public record Backup(string Username, string Analysis);

    /// <summary>
    /// All that the server keeps.
    /// </summary>
    public class ServerState
    {
        public ConcurrentDictionary<string, string> Passwords { get; } = new();
        public ConcurrentDictionary<string, string> Tokens { get; } = new();
        public List<CottonField> CottonFields { get; } = new();
        /// <summary>Images by container, then by file name.</summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<string, byte[]>> Containers { get; } = new();
        public ConcurrentDictionary<string, string> Backups { get; } = new();
        public ConcurrentQueue<Dictionary<string, object>> ImprovedAnswers { get; } = new();
    }

    public static class Server
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddSingleton<ServerState>();
            // Bodies keep the member names as the app's models spell them.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var state = app.Services.GetRequiredService<ServerState>();

            string Owner(HttpContext context)
            {
                var header = context.Request.Headers.Authorization.ToString();
                return header.StartsWith("Bearer ") && state.Tokens.TryGetValue(header.Substring(7), out var email) ? email : null;
            }

            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value;
                if (path == "/api/Account/Register" || path == "/Token" || path == "/api/Authorization" || Owner(context) != null)
                    await next();
                else
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            });

            app.MapPost("/api/Account/Register", (Account account) =>
                account.Password == account.ConfirmPassword && state.Passwords.TryAdd(account.Email, account.Password)
                    ? Results.Ok() : Results.BadRequest());

            app.MapPost("/Token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password" || !state.Passwords.TryGetValue(form["username"].ToString(), out var password)
                    || password != form["password"])
                    return Results.BadRequest(new Dictionary<string, string> { ["error"] = "invalid_grant" });
                var token = Guid.NewGuid().ToString("N");
                state.Tokens[token] = form["username"];
                return Results.Ok(new Dictionary<string, string> { ["access_token"] = token, ["token_type"] = "bearer" });
            });

            app.MapGet("/api/Authorization", (string email) => Results.Json(state.Passwords.ContainsKey(email ?? "") ? "true" : "false"));

            app.MapPost("/api/CottonFields", (CottonField field) =>
            {
                lock (state.CottonFields)
                    state.CottonFields.Add(field);
                return Results.Ok();
            });

            app.MapGet("/api/CottonFields", (string user) =>
            {
                lock (state.CottonFields)
                {
                    var fields = state.CottonFields.Where(f => f.User == user).ToList();
                    return Results.Ok(new
                    {
                        Suppliers = fields.Select(f => f.Supplier).Distinct().ToList(),
                        CottonTypes = fields.Select(f => f.CottonType).Distinct().ToList(),
                    });
                }
            });

            app.MapGet("/api/CottonDetails", (HttpContext context) =>
            {
                var owner = Owner(context);
                lock (state.CottonFields)
                    return Results.Ok(state.CottonFields.Select((f, i) => (f, i)).Where(x => x.f.User == owner)
                        .Select(x => new { Id = x.i + 1, Fornitore = x.f.Supplier, TipoDiCotone = x.f.CottonType, UserId = x.f.User })
                        .ToList());
            });

            async Task<List<string>> Keep(HttpRequest request)
            {
                var kept = new List<string>();
                foreach (var file in (await request.ReadFormAsync()).Files)
                {
                    using var stream = new System.IO.MemoryStream();
                    await file.CopyToAsync(stream);
                    state.Containers.GetOrAdd(ContainerOf(file.FileName), _ => new())[file.FileName] = stream.ToArray();
                    kept.Add(file.FileName);
                }
                return kept;
            }

            app.MapPost("/api/DLServices/ImageCheck", async (HttpRequest request) =>
            {
                var name = (await Keep(request)).Single();
                // Too dark to grade.
                var bad = Luminances(state.Containers[ContainerOf(name)][name]).Average() < 0.5;
                return Results.Ok(new { State = bad ? "Bad" : "Good", Image = name });
            });

            app.MapPost("/api/SaveToBlob", async (HttpRequest request) => Results.Ok(await Keep(request)));

            app.MapDelete("/api/Blob", (string blob) =>
                state.Containers.TryGetValue(ContainerOf(blob), out var images) && images.TryRemove(blob, out _)
                    ? Results.Ok() : Results.NotFound());

            app.MapGet("/api/DLServices/CottonCategory", (string container, string user) =>
            {
                if (!state.Containers.TryGetValue(container ?? "", out var images) || images.IsEmpty)
                    return Results.NotFound();
                var levels = images.OrderBy(i => i.Key, StringComparer.Ordinal)
                    .Select(i => (image: i.Key, level: TrashLevel(i.Value))).ToList();
                return Results.Ok(new
                {
                    user,
                    wholeCategory = Grade(levels.Average(l => l.level)),
                    ContainerName = container,
                    Date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    imageCategories = levels.Select(l => new { l.image, cottonCategory = Grade(l.level) }),
                });
            });

            app.MapPost("/api/BakckupAnalysis", (Backup backup) =>
            {
                state.Backups[backup.Username] = backup.Analysis;
                return Results.Ok();
            });

            app.MapGet("/api/BakckupAnalysis", (string user) => Results.Text(state.Backups.GetValueOrDefault(user ?? "", "")));

            app.MapPost("/api/ImproveAnswers", (Dictionary<string, object> answer) =>
            {
                state.ImprovedAnswers.Enqueue(answer);
                return Results.Ok();
            });

            return app;
        }

        /// <summary>
        /// A photo's container is its file name up to the first '_'.
        /// </summary>
        static string ContainerOf(string imageName) => imageName.Split('_')[0];

        /// <summary>
        /// Each pixel's luminance, from 0 (black) to 1 (white).
        /// </summary>
        static double[] Luminances(byte[] image)
        {
            using var bitmap = SKBitmap.Decode(image) ?? throw new ArgumentException("Not an image.");
            return bitmap.Pixels.Select(p => (0.299 * p.Red + 0.587 * p.Green + 0.114 * p.Blue) / 255).ToArray();
        }

        /// <summary>
        /// The percentage of pixels whose luminance is under half.
        /// </summary>
        static double TrashLevel(byte[] image)
        {
            var luminances = Luminances(image);
            return luminances.Count(l => l < 0.5) * 100.0 / luminances.Length;
        }

        /// <summary>
        /// The bands that the app shows for each grade.
        /// </summary>
        static string Grade(double trashLevel) =>
            trashLevel < 1.5 ? "A" : trashLevel < 3.0 ? "B" : trashLevel < 4.5 ? "C" : "D";
    }
}
