/*
 * Parses key=value command-line arguments into a CommandLineParameters object and builds a masked
 * copy of the arguments for logging. Parse matches each argument against a fixed list of prefixes
 * and strips surrounding quotes. It then fills defaults: Output from the file name of File, Path
 * from the current directory, and Process as "0".
 */
using System;
using System.IO;

public class CommandLineParameters
{
    public string File { get; set; }
    public string Server { get; set; }
    public string Id { get; set; }
    public string Password { get; set; }
    public string Output { get; set; }
    public string Dir { get; set; }
    public string Path { get; set; }
    public string Process { get; set; }

    // Method to return all parameters
    public string GetAllParameters()
    {
        return $"File: {File}, Server: {Server}, Id: {Id}, Password: {Password}, Output: {Output}, Dir: {Dir}, Path: {Path}, Process: {Process}";
    }
}

public static class CommandLineParser
{
    public static CommandLineParameters Parse(string[] args)
    {
        CommandLineParameters parameters = new CommandLineParameters();

        // Parsing the arguments
        foreach (var arg in args)
        {
            // Prefix matching is case-sensitive, unmatched arguments are ignored, and a repeated
            // key overwrites the earlier value. Trim removes quotes at both ends, so file="a
            // b.txt" yields a b.txt.
            if (arg.StartsWith("file="))
                parameters.File = arg.Substring("file=".Length).Trim('"');
            else if (arg.StartsWith("server="))
                parameters.Server = arg.Substring("server=".Length).Trim('"');
            else if (arg.StartsWith("id="))
                parameters.Id = arg.Substring("id=".Length).Trim('"');
            else if (arg.StartsWith("password="))
                parameters.Password = arg.Substring("password=".Length).Trim('"');
            else if (arg.StartsWith("output="))
                parameters.Output = arg.Substring("output=".Length).Trim('"');
            else if (arg.StartsWith("dir="))
                parameters.Dir = arg.Substring("dir=".Length).Trim('"');
            else if (arg.StartsWith("path="))
                parameters.Path = arg.Substring("path=".Length).Trim('"');
            else if (arg.StartsWith("process="))
                parameters.Process = arg.Substring("process=".Length).Trim('"');

        }

        // If output path is missing, use the filename
        if (string.IsNullOrEmpty(parameters.Output))
        {
            // Check if the File parameter is set and extract the filename from the path
            if (!string.IsNullOrEmpty(parameters.File))
            {
                // For example, file=C:\data\report.csv with no output= gives Output "report.csv".
                // If File is also empty, Output stays null.
                parameters.Output = Path.GetFileName(parameters.File);
            }
        }

        // If Path is missing, set it to the current directory
        if (string.IsNullOrEmpty(parameters.Path))
        {
            // This is the process's working directory, which need not be the executable's folder.
            parameters.Path = Directory.GetCurrentDirectory();
        }

        // If Process is missing, set it to "0"
        if (string.IsNullOrEmpty(parameters.Process))
        {
            parameters.Process = "0";
        }


        return parameters;
    }

    // Obscure sensitive parameters and return as string
    public static string ObscureSensitiveParameters(string[] args)
    {
        var obscuredArgs = new System.Collections.Generic.List<string>();

        foreach (var arg in args)
        {
            if (arg.StartsWith("password="))
            {
                // The key part is always "password" here, so any value becomes "password=******".
                // The fixed six asterisks do not reveal the real length.
                obscuredArgs.Add(arg.Split('=')[0] + "=" + "******");
            }
            else
            {
                obscuredArgs.Add(arg);
            }
        }

        // Arguments that contained spaces are joined with spaces, so their original grouping is
        // not visible in the result.
        return string.Join(" ", obscuredArgs);
    }

}
