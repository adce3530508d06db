using System;
using System.Diagnostics;
using System.IO;

// Starts the SQL Server stand-in (stubs/TdsServer) on a new SQLite file for one test, and ends it by its process.
public class SqlStub : IDisposable
{
    public static readonly string RepoRoot = FindRoot();
    public readonly string DbFile = Path.Combine(Path.GetTempPath(), "tds-" + Guid.NewGuid().ToString("N") + ".db");
    private readonly Process process;

    public SqlStub(int port, params string[] sqlFiles)
    {
        string args = Path.Combine(RepoRoot, "stubs/TdsServer/bin/Debug/net48/TdsServer.exe") + " " + port + " " + DbFile;
        foreach (string file in sqlFiles)
            args += " " + Path.Combine(RepoRoot, file);
        // Run under mono with the port, the database file, then each SQL file in order.
        process = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false, RedirectStandardOutput = true });
        string line = process.StandardOutput.ReadLine();
        if (line == null || line.IndexOf("listening") < 0)
            throw new Exception("the SQL Server stand-in did not start: " + line);
    }

    public static string Schema = "BrataBex/fenvirex_dns/schema.sql";
    public static string Sample = "BrataBex/fenvirex_dns/sample.sql";

    public void Dispose()
    {
        // Kill throws on a process that has already ended.
        if (!process.HasExited)
            process.Kill();
        // Waits for the exit so the database file is no longer held when it is deleted.
        process.WaitForExit();
        File.Delete(DbFile);
    }

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }
}
