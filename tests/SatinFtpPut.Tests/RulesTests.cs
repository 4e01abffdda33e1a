/*
 * Calls the program's static diagnostics and parser methods in-process instead of starting the
 * program. Before each test, the constructor points Logger at a fresh temporary folder with
 * process tag "0", so anything these calls log stays out of the real working folder.
 */
using System.IO;
using Xunit;

// The rules the jobs rest on: the diagnostics' return codes inside the lab, and the parser
public class RulesTests
{
    public RulesTests()
    {
        Logger.SetConfig(Directory.CreateTempSubdirectory("satin-test-").FullName, "0");
    }

    [Theory]
    [InlineData(ProgramTests.Server, "satinpass", 0)]
    [InlineData("nohost.invalid", "satinpass", 3)]
    [InlineData("198.51.100.3", "satinpass", 4)]
    [InlineData("198.51.100.2", "satinpass", 5)]
    [InlineData(ProgramTests.Server, "wrong", 6)]
    public void RunDiagnostics_ReturnsTheCodeOfTheFirstFailingStep(string server, string password, int expected)
    {
        // Each row changes one input from the working first row and expects that step's own code.
        Assert.Equal(expected, FtpDiagnostics.RunDiagnostics(server, "satin", password));
    }

    [Fact]
    public void Parse_FillsDefaultsAndTrimsQuotes()
    {
        var parameters = CommandLineParser.Parse(new[] { "file=\"some dir/data.csv\"", "server=\"ftp.lab.test\"" });

        Assert.Equal("some dir/data.csv", parameters.File);
        Assert.Equal("ftp.lab.test", parameters.Server);
        // Output falls back to the file name part of File.
        Assert.Equal("data.csv", parameters.Output);
        Assert.Equal(Directory.GetCurrentDirectory(), parameters.Path);
        Assert.Equal("0", parameters.Process);
    }

    [Fact]
    public void ObscureSensitiveParameters_MasksOnlyThePassword()
    {
        // "secret" has six characters and becomes six asterisks, while other arguments pass
        // through unchanged.
        Assert.Equal("id=satin password=****** dir=a",
            CommandLineParser.ObscureSensitiveParameters(new[] { "id=satin", "password=secret", "dir=a" }));
    }
}
