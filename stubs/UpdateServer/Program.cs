// 替身 (stand-in): 游戏更新服务器在本机的替身, 不是真正的更新服务器.
// 用 GameClient 替身的 GameClient.exe 与 version.ini 打包客户端 zip (都在 zip 根目录), 由这个 zip 算出大小与 MD5,
// 在 127.0.0.1:8090 提供版本信息 /version.json (VersionManager 读取的格式) 与 /client.zip (支持断点续传).
// 在仓库根目录启动: dotnet build stubs/GameClient && dotnet run --project stubs/UpdateServer
using System.IO.Compression;
using System.Security.Cryptography;

const string Address = "http://127.0.0.1:8090";
const string VersionFile = "version.ini";
string zipPath = Path.Combine(AppContext.BaseDirectory, "client.zip");
File.Delete(zipPath);
using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
{
    zip.CreateEntryFromFile("../GameClient/bin/Debug/net48/GameClient.exe", "GameClient.exe");
    zip.CreateEntryFromFile(VersionFile, "version.ini");
}

var info = new
{
    version = File.ReadAllText(VersionFile).Trim(),
    url = Address + "/client.zip",
    size = new FileInfo(zipPath).Length,
    md5 = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(zipPath))),
};

WebApplication app = WebApplication.Create();
app.MapGet("/version.json", () => info);
app.MapGet("/client.zip", () => Results.File(zipPath, "application/zip", enableRangeProcessing: true));
app.Run(Address);
