/*
 * Runs the built program end to end as a child dotnet process, then checks its console output,
 * exit code, log file and the bytes stored under the FTP server's root on local disk. Every test
 * starts Run in a fresh temporary working folder and writes a random local file, and all but the
 * failed-upload test use a remote folder with a GUID in its name, so runs cannot collide. Run must
 * come before Log or exitCode are read, because both are produced by that call.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each job end to end: the built SatinFtpPut.dll against the lab's ProFTPD (tests/lab.sh),
// run inside the lab's client namespace by tests/run.sh.
public class ProgramTests
{
    public const string Server = "198.51.100.1";
    public const string FtpRoot = "/tmp/satin-lab/root";

    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own empty working
    /// folder.
    /// </summary>
    private readonly string work = Directory.CreateTempSubdirectory("satin-test-").FullName;
    private int exitCode;

    // Starts the program as a user does and returns its console output; keeps its exit code
    private string Run(params string[] args)
    {
        // The working folder is also where the log lands when no path= is given, so Log finds it
        // in every test.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = work, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SatinFtpPut.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        // Reading all output before WaitForExit keeps the child from blocking on a full stdout
        // pipe.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        exitCode = process.ExitCode;
        return output;
    }

    private string LocalFile(string name)
    {
        string file = Path.Combine(work, name);
        // Sixteen random bytes, so an exact byte comparison proves this very file was stored.
        File.WriteAllBytes(file, Guid.NewGuid().ToByteArray());
        return file;
    }

    private string Log() => File.ReadAllText(Path.Combine(work, "log", "ftp-put.txt"));

    [Fact]
    public void Upload_CreatesTheMissingFoldersAndStoresTheFileUnderTheOutputName()
    {
        // The folder is two levels deep and new, so the upload must create both levels.
        string file = LocalFile("local.bin"), dir = "up-" + Guid.NewGuid().ToString("N") + "/b";

        Run("file=" + file, "server=" + Server, "id=satin", "password=satinpass", "output=stored.bin", "dir=" + dir);

        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(FtpRoot, dir, "stored.bin")));
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void MissingParameters_PrintUsageLogTheMissingOnesAndUploadNothing()
    {
        string dir = "missing-" + Guid.NewGuid().ToString("N");

        // server is absent and password is empty; the log must list both as missing.
        string console = Run("file=" + LocalFile("a.bin"), "id=satin", "password=", "dir=" + dir);

        Assert.Contains("Usage: ", console);
        Assert.Contains("Missing required parameters: - server=[string] (FTP server address is required) - password=[string]", Log());
        Assert.False(Directory.Exists(Path.Combine(FtpRoot, dir)));
        Assert.Equal(1, exitCode);
    }

    [Fact]
    public void RunLog_LinesLandUnderPathTaggedWithProcessAndThePasswordMasked()
    {
        string dir = "log-" + Guid.NewGuid().ToString("N");

        string console = Run("file=" + LocalFile("plain.bin"), "server=" + Server, "id=satin", "password=satinpass",
            "dir=" + dir, "path=" + work, "process=7");

        string log = Log();
        Assert.True(File.Exists(Path.Combine(FtpRoot, dir, "plain.bin")));
        // "satinpass" has nine characters and turns into nine asterisks, so the mask keeps the
        // value's length.
        Assert.Contains("[7] password = *********", log);
        Assert.Contains("[7] Upload Status: 226", log);
        Assert.DoesNotContain("satinpass", log);
        Assert.Contains("[7] Upload Status: 226", console);
    }

    [Fact]
    public void FailedUpload_AbortsWithoutRetryThenLogsTheDiagnosticsReturnCode()
    {
        Run("file=" + LocalFile("a.bin"), "server=" + Server, "id=satin", "password=wrong", "dir=x/y");

        string log = Log();
        Assert.Contains("Aborting upload.", log);
        Assert.DoesNotContain("Retrying", log);
        // EndsWith requires the diagnostics line to be the last thing logged; 6 matches the
        // wrong-password row in RulesTests.
        Assert.EndsWith("Diagnostics completed. Return code: 6", log);
        Assert.Equal(1, exitCode);
    }
}
