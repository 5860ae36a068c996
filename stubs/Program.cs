// Stand-in for the export API server that the client talks to at ApiSettings:BaseUrl. It is not
// the real server: it checks logins against the accounts in its own appsettings.json, hands out
// random tokens, and serves the rows of startlist-data.csv (fields in the order of
// ExportOmegaCSVModel, Date as yyyy-MM-dd) whose Date lies in the asked range.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});
var app = builder.Build();

var tokens = new ConcurrentDictionary<string, string>();
var dataPath = Path.Combine(AppContext.BaseDirectory, "startlist-data.csv");

app.MapPost("/api/auth/login", (LoginRequest request) =>
{
    var match = app.Configuration.GetSection("Accounts").GetChildren()
        .Any(a => a.Key == request.Username && a.Value == request.Password);
    if (!match)
        return Results.Unauthorized();

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = request.Username!;
    return Results.Ok(new { token });
});

app.MapGet("/api/export/omega", (HttpRequest http, DateOnly fromDate, DateOnly toDate) =>
{
    var header = http.Headers.Authorization.ToString();
    if (!header.StartsWith("Bearer ") || !tokens.ContainsKey(header["Bearer ".Length..]))
        return Results.Unauthorized();

    var rows = File.ReadAllLines(dataPath)
        .Where(line => line.Length > 0)
        .Where(line =>
        {
            var date = DateOnly.ParseExact(line.Split(';')[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return date >= fromDate && date <= toDate;
        })
        .ToList();
    if (rows.Count == 0)
        return Results.NotFound();

    return Results.Text(string.Join("\r\n", rows) + "\r\n", "text/csv; charset=utf-8");
});

app.Run();

record LoginRequest(string? Username, string? Password);
