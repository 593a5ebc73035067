// Stand-in for the site's web server, which the installer reads at SystemVariable.BaseURL.
// Serves the folder given as its first argument:
//   dotnet run --project stubs/InstallerServer -- <folder> --urls http://127.0.0.1:5000
// GET /api/Installer/SiteInfo                         : <folder>/SiteInfo.json
// GET /api/Installer/LauncherDownload?TargetFileName=N : <folder>/N, 404 where there is none
String _Folder = Path.GetFullPath(args[0]);

var app = WebApplication.Create(args[1..]);

app.MapGet("/api/Installer/SiteInfo", () => SendFile("SiteInfo.json", "application/json"));
app.MapGet("/api/Installer/LauncherDownload", (String TargetFileName) => SendFile(TargetFileName, "application/zip"));

app.Run();

IResult SendFile(String Filename, String ContentType)
{
    String _Path = Path.Combine(_Folder, Filename);
    if (Path.GetFileName(Filename) != Filename || File.Exists(_Path) == false) return Results.NotFound();

    return Results.File(_Path, ContentType);
}
