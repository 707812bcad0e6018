using System.Data.SQLite;
using InstrumentManager.Models;

namespace Tests;

/// <summary>
/// The program's app-data folder, made in a temp folder as the README's set-up step makes it: the
/// databases from the shipped SQL, custom-conf.json, the placeholder manual and the service mode's
/// Firmware folder. The program's own Constants.Paths are pointed
/// at it (a sub-customer folder, as UpdatePaths does it) and EF's DataDirectory with them.
/// </summary>
static class AppData
{
    public static readonly string Repo = FindRepo();
    static readonly string root = Directory.CreateTempSubdirectory("appdata").FullName;

    static string FindRepo()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "InstrumentSuite.sln")))
            dir = Path.GetDirectoryName(dir.TrimEnd('/'))!;
        return dir;
    }

    /// <summary>
    /// Fresh databases and folders; returns the base folder.
    /// </summary>
    public static string Reset()
    {
        Constants.Paths.SubCustomersFolder = root;
        SQLiteConnection.ClearAllPools();
        if (Directory.Exists(Path.Combine(root, "app")))
            Directory.Delete(Path.Combine(root, "app"), true);
        Constants.Paths.UpdatePaths("app");
        var baseDir = Constants.Paths.BaseAppData;
        AppDomain.CurrentDomain.SetData("DataDirectory", baseDir);
        foreach (var dir in new[] { Constants.Paths.Dbs, Constants.Paths.Custom, Constants.Paths.ConfigFiles, Constants.Paths.ProfileImages, Constants.Paths.RestoreDataFiles, Constants.Paths.FwsOld, Constants.Paths.TempBackup, Constants.Paths.Docs, Path.Combine(baseDir, "Firmware") })
            Directory.CreateDirectory(dir);
        File.Copy(Path.Combine(Repo, "002_InstrumentManager/data/custom/custom-conf.json"), Path.Combine(Constants.Paths.Custom, "custom-conf.json"), true);
        File.Copy(Path.Combine(Repo, "002_InstrumentManager/data/docs/Mini_Manual.pdf"), Path.Combine(Constants.Paths.Docs, "Mini_Manual.pdf"), true);
        CreateDb(Constants.Paths.InstrumentsDb, "instruments.sql");
        CreateDb(Constants.Paths.ProfilesDb, "profiles.sql");
        return baseDir;
    }

    static void CreateDb(string file, string sql)
    {
        using var connection = new SQLiteConnection($"Data Source={file}");
        connection.Open();
        using var command = new SQLiteCommand(File.ReadAllText(Path.Combine(Repo, "002_InstrumentManager/data", sql)), connection);
        command.ExecuteNonQuery();
    }
}
