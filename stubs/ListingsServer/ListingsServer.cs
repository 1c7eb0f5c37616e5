// Stand-in for the TV schedule file server and the listings search API the app calls (not reachable here): serves listings/<channelId>.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication app = WebApplication.Create(args);
string listingsDir = app.Configuration["listings"] ?? Path.Combine(AppContext.BaseDirectory, "listings");

List<Prog> Load(string channelId, string date)
{
    string file = Path.Combine(listingsDir, channelId + ".txt");
    if (!File.Exists(file) || !DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime day))
        return null;

    List<Prog> programs = new List<Prog>();
    foreach (string line in File.ReadAllLines(file).Where(x => x.Trim().Length > 0))
    {
        string[] f = line.Split('\t');
        Array.Resize(ref f, 9);
        TimeSpan start = TimeSpan.ParseExact(f[0], @"hh\:mm", CultureInfo.InvariantCulture);
        programs.Add(new Prog
        {
            BroadcastDate = day.ToString("yyyy-MM-dd"),
            ChannelId = channelId,
            Time = day + start + TimeSpan.FromDays(start.Hours < 5 ? 1 : 0),
            Duration = TimeSpan.FromMinutes(int.Parse(f[1])),
            Genre = int.Parse(f[2]),
            IsLive = f[3]?.Contains('L') == true,
            IsRerun = f[3]?.Contains('R') == true,
            Title = f[4],
            TitleOrig = NullIfEmpty(f[5]),
            Punchline = NullIfEmpty(f[6]),
            Episode = NullIfEmpty(f[7]),
            Description = NullIfEmpty(f[8])
        });
    }
    return programs.OrderBy(x => x.Time).ToList();
}

static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

app.MapGet("/tv/schedule/{channelId}/{date}utc.txt", (string channelId, string date) =>
{
    List<Prog> programs = Load(channelId, date);
    if (programs == null)
        return Results.NotFound();

    return Results.Text(string.Concat(programs.Select(p => string.Join("\t", p.Time.ToString("yyyy-MM-dd'T'HH:mm'Z'"), (int)p.Duration.TotalMinutes, p.Genre,
        (p.IsLive ? "L" : "") + (p.IsRerun ? "R" : ""), p.Title, p.TitleOrig, p.Punchline, p.Episode, p.Description) + "\n")), "text/plain; charset=utf-8");
});

app.MapPost("/api/Search", (SearchRequest request) =>
{
    string text = request.SearchText ?? string.Empty;
    List<Prog> found = (request.ChannelIds ?? new List<string>())
        .SelectMany(c => (request.BroadcastDates ?? new List<string>()).SelectMany(d => Load(c, d.Replace("-", "")) ?? new List<Prog>()))
        .Where(p => new[] { p.Title, p.TitleOrig, p.Punchline, p.Description }.Any(s => s != null && s.Contains(text, StringComparison.OrdinalIgnoreCase)))
        .OrderBy(p => p.Time)
        .Take(Math.Max(request.MaxResults, 0))
        .ToList();

    MemoryStream stream = new MemoryStream();
    new DataContractJsonSerializer(typeof(List<Prog>)).WriteObject(stream, found);
    return Results.Bytes(stream.ToArray(), "application/json; charset=utf-8");
});

app.Run();

public class SearchRequest
{
    public string SearchText { get; set; }
    public int MaxResults { get; set; }
    public List<string> ChannelIds { get; set; }
    public List<string> BroadcastDates { get; set; }
}

public class Prog
{
    public string BroadcastDate { get; set; }
    public string ChannelId { get; set; }
    public string Title { get; set; }
    public string TitleOrig { get; set; }
    public string Punchline { get; set; }
    public string Description { get; set; }
    public string Episode { get; set; }
    public DateTime Time { get; set; }
    public TimeSpan Duration { get; set; }
    public int Genre { get; set; }
    public bool IsLive { get; set; }
    public bool IsRerun { get; set; }
}
