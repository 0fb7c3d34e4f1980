// stubs/Server: stand-in for the document server, on 127.0.0.1 only. It serves one folder for one
// account and one five-digit volume:
//   dotnet Server.dll --port 8080 --folder eb --user u1 --password p1 --volume 12345
// A multipart POST to any page of the folder registers photos (filedo[i], commentdo[i] and the
// sender's fields) and answers OK:<volume>:<unit>:<count>:<id>[:<id>...]; a wrong account gets
// 403, another volume 404. Logon.do starts a session; DispCate.do, DispSearch.do and
// DispDetail.do list what was registered to a logged-on session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var options = new Dictionary<string, string> { { "port", "8080" }, { "folder", "eb" }, { "user", "u1" }, { "password", "p1" }, { "volume", "12345" } };
for (int i = 0; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-')] = args[i + 1];
}
string folder = "/" + options["folder"];
var items = new List<Item>();
var sessions = new ConcurrentDictionary<string, bool>();
int nextId = 1000;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add("http://127.0.0.1:" + options["port"]);

app.MapPost(folder + "/{page}", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    if (form["username"] != options["user"] || form["password"] != options["password"])
    {
        return Results.Text("ユーザーに権限がありません", statusCode: 403);
    }
    if (form["volumeName"] != options["volume"])
    {
        return Results.Text("ボリュームがありません", statusCode: 404);
    }
    var photos = new List<Photo>();
    for (int i = 0; form.Files["filedo[" + i + "]"] is IFormFile file; i++)
    {
        photos.Add(new Photo(file.FileName, file.Length, form["commentdo[" + i + "]"]));
    }
    string unit = form["registUnit"];
    var groups = unit == "r0" ? new List<List<Photo>> { photos } : photos.Select(photo => new List<Photo> { photo }).ToList();
    var registered = new List<Item>();
    lock (items)
    {
        foreach (var group in groups)
        {
            var item = new Item(Interlocked.Increment(ref nextId), unit, form["itemID"], form["linkTitle"], form["geolat"], form["geolong"], group);
            items.Add(item);
            registered.Add(item);
            Console.WriteLine("registered " + item);
        }
    }
    return Results.Text("OK:" + options["volume"] + ":" + unit + ":" + photos.Count + ":" + string.Join(":", registered.Select(item => item.Id)));
});

app.MapGet(folder + "/Logon.do", (HttpContext context) =>
{
    if (context.Request.Query["username"] != options["user"] || context.Request.Query["password"] != options["password"])
    {
        return Page("ログオン", 403, "ユーザーIDまたはパスワードが違います。");
    }
    string session = Guid.NewGuid().ToString("N");
    sessions[session] = true;
    context.Response.Cookies.Append("JSESSIONID", session, new CookieOptions { Path = folder });
    return Page("ログオン", 200, "ログオンしました。");
});

app.MapGet(folder + "/{page}.do", (HttpContext context, string page) =>
{
    var query = context.Request.Query;
    if (!context.Request.Cookies.TryGetValue("JSESSIONID", out var session) || !sessions.ContainsKey(session))
    {
        return Page(page, 403, "ログオンしてください。");
    }
    if (query["volumeName"] != options["volume"])
    {
        return Page(page, 404, "ボリュームがありません。");
    }
    string volume = "volumeName=" + options["volume"];
    string links = Link("DispCate.do?" + volume, "カテゴリ") + " " + Link("DispSearch.do?" + volume, "全件検索");
    List<Item> shown;
    lock (items)
    {
        shown = items.ToList();
    }
    switch (page)
    {
        case "DispCate":
            var units = shown.GroupBy(item => item.Unit).Select(g => "<li>" + Link("DispSearch.do?" + volume + "&svitemID=" + string.Join(" ", g.Select(item => item.Id)), Unit(g.Key) + " " + g.Count() + "件") + "</li>");
            return Page("カテゴリ " + options["volume"], 200, links + "<ul>" + string.Concat(units) + "</ul>");
        case "DispSearch":
            var ids = ((string)query["svitemID"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var found = shown.Where(item => ids.Length == 0 || ids.Contains(item.Id.ToString())).Select(item => "<li>" + Link("DispDetail.do?" + volume + "&itemID=" + item.Id, "登録 " + item.Id) + " " + item.Photos.Count + "枚</li>");
            return Page("検索結果", 200, links + "<ul>" + string.Concat(found) + "</ul>");
        case "DispDetail":
            var detail = shown.FirstOrDefault(item => item.Id.ToString() == query["itemID"]);
            if (detail == null)
            {
                return Page("詳細", 404, "登録がありません。");
            }
            var rows = detail.Photos.Select(photo => "<li>" + WebUtility.HtmlEncode(photo.Name) + " (" + photo.Bytes + " bytes) " + WebUtility.HtmlEncode(photo.Comment) + "</li>");
            return Page("登録 " + detail.Id, 200, links + "<p>" + Unit(detail.Unit) + "</p><ul>" + string.Concat(rows) + "</ul>");
        default:
            return Page(page, 404, "ページがありません。");
    }
});

app.Run();

static IResult Page(string title, int status, string body) =>
    Results.Content("<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>", "text/html; charset=utf-8", Encoding.UTF8, status);

static string Link(string href, string text) => "<a href=\"" + WebUtility.HtmlEncode(href) + "\">" + text + "</a>";

static string Unit(string unit) => unit == "r0" ? "まとめて登録" : "画像単位で登録";

record Photo(string Name, long Bytes, string Comment);

record Item(int Id, string Unit, string ItemID, string LinkTitle, string Latitude, string Longitude, List<Photo> Photos)
{
    public override string ToString() =>
        Id + ": unit=" + Unit + " itemID=" + ItemID + " linkTitle=" + LinkTitle + " geolat=" + Latitude + " geolong=" + Longitude + " photos="
        + string.Join(", ", Photos.Select(photo => photo.Name + " (" + photo.Bytes + " bytes) comment=" + photo.Comment));
}
