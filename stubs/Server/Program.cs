// Stand-in for the app's download and licence servers, which no machine here reaches: personal
// maps by code, the skin list, skins zipped on request from a folder of view conf JSONs, and the
// FAQ, all served from the data folder. Both check_code.php addresses are purchase checks: they
// always refuse. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
string data = Path.Combine(AppContext.BaseDirectory, "data");

app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} {context.Response.StatusCode}");
});

IResult FileOr404(string path, string contentType) =>
    File.Exists(path) ? Results.File(File.ReadAllBytes(path), contentType) : Results.NotFound();

IResult Skin(string code)
{
    string folder = Path.Combine(data, "skins", Path.GetFileName(code));
    if (!Directory.Exists(folder))
        return Results.NotFound();
    var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, zip);
    return Results.File(zip.ToArray(), "application/zip");
}

IResult Refuse() => Results.Text("{\"Error\":true,\"Skins\":\"\"}", "application/json");

app.MapGet("/norrivan-app/mappe/v3/{code}.json", (string code) => FileOr404(Path.Combine(data, "maps", Path.GetFileName(code) + ".json"), "application/json"));
app.MapGet("/app/skins/skins.json", () => FileOr404(Path.Combine(data, "skins.json"), "application/json"));
app.MapGet("/app/skins/zip/{code}.zip", Skin);
app.MapGet("/norrivan-app/skins/zip/{code}.zip", Skin);
app.MapGet("/faq.xml", () => FileOr404(Path.Combine(data, "faq.xml"), "application/xml"));
app.MapGet("/app/skins/check_code.php", Refuse);
app.MapGet("/norrivan-app/check_code.php", Refuse);

app.Run();
