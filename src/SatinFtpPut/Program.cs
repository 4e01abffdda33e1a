using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace SatinFtpPut
{
    /// <summary>
    /// Exit code 1 for missing parameters, a failed upload or any unhandled error, and 0 otherwise.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Argument format is key=value. See the usage text below.
        /// </summary>
        static async Task Main(string[] args)
        {
            // Global exception handler to catch unhandled exceptions
            try
            {
                // Get the full directory and file name
                string fullPath = Assembly.GetExecutingAssembly().Location;

                // Extract executable name only
                string executableName = Path.GetFileName(fullPath);

                // Get full product info from the executable itself
                FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(fullPath);

                // Step 1: Parse the command-line parameters using CommandLineParser
                CommandLineParameters parameters = CommandLineParser.Parse(args);

                // Get the version from the current assembly
                string version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown version";

                // Use the custom Logger class to initialize the config.
                Logger.SetConfig(parameters.Path, parameters.Process);

                // SetConfig runs just before this, so the first log line goes under the parsed
                // Path with the right process id. It is written even when parameters are missing.
                Logger.LogFile($"{fileInfo.ProductName} v{version}");

                // Step 2: Check for missing required parameters and collect missing ones
                StringBuilder missingParams = new StringBuilder();

                // Step 3: Check for missing required parameters
                if (string.IsNullOrEmpty(parameters.File))
                {
                    missingParams.Append("  - file=[string] (File path is missing or invalid)");
                }
                if (string.IsNullOrEmpty(parameters.Server))
                {
                    missingParams.Append(" - server=[string] (FTP server address is required)");
                }
                if (string.IsNullOrEmpty(parameters.Id))
                {
                    missingParams.Append(" - id=[string] (FTP username is required)");
                }
                if (string.IsNullOrEmpty(parameters.Password))
                {
                    missingParams.Append(" - password=[string] (FTP password is required)");
                }

                // Step 4: If any required parameters are missing, log the missing parameters and prompt usage
                if (missingParams.Length > 0)
                {


                    // The usage text goes straight to the console and is not written to the log
                    // file. [m] marks mandatory parameters and [o] optional ones.
                    Console.WriteLine("------------------------------------------------------------------------------------------------------------------------");

                    // Using the Logger class for color formatting
                    Console.Write($"Usage: ");
                    Logger.PrintCommandName($"{executableName} ");
                    Logger.PrintParameterWithFlag("file=", $"[file to upload]", "[m]");
                    Logger.PrintParameterWithFlag("server=", $"[FTP server address]", "[m]");
                    Logger.PrintParameterWithFlag("id=", $"[FTP user name]", "[m]");
                    Logger.PrintParameterWithFlag("password=", $"[FTP password]", "[m]");
                    Logger.PrintParameterWithFlag("output=", $"[File name to store as]", "[o]");
                    Logger.PrintParameterWithFlag("dir=", $"[FTP folder to store in]", "[o]");

                    // optional
                    Logger.PrintParameterWithFlag("path=", "[Satin central folder]", "[o]");
                    Logger.PrintParameterWithFlag("process=", "[PID of calling process]", "[o]");

                    Console.ResetColor();

                    Console.WriteLine("\n------------------------------------------------------------------------------------------------------------------------\n");

                    // Build the full error message
                    string errorMessage = $"##### Error: Missing required parameters: " + missingParams.ToString().Trim() + " #####";

                    // Log the error using the Logger (make sure Logger is initialized)
                    Logger.LogFile(errorMessage, "error");

                    // Setting ExitCode and returning, instead of calling Environment.Exit, lets
                    // Main finish normally.
                    Environment.ExitCode = 1;
                    return;
                }

                // The raw argument line is logged with the password value replaced by asterisks.
                Logger.LogFile(CommandLineParser.ObscureSensitiveParameters(args));

                Logger.LogFile("server = " + parameters.Server);
                Logger.LogFile("id = " + parameters.Id);
                // isPassword makes the file and console show asterisks of the same length as the
                // password.
                Logger.LogFile("password = " + parameters.Password, "normal", true);
                Logger.LogFile("file = " + parameters.File);
                Logger.LogFile("output = " + parameters.Output);
                Logger.LogFile("dir = " + parameters.Dir);
                Logger.LogFile("path = " + parameters.Path);
                Logger.LogFile("process = " + parameters.Process);

                // 5. Resolve the full path of the local file
                string sourcePath = Path.GetFullPath(parameters.File);      // Path to the local file

                // A relative file path is resolved against the current directory before upload.
                Logger.LogFile("Starting file upload...");

                // 6. Create an instance of FTPUploader and upload the file
                FTPUploader uploader = new FTPUploader(parameters.Server, parameters.Id, parameters.Password);

                try
                {

                    // A null Dir uploads to the server root. Output defaults to the local file
                    // name.
                    await uploader.UploadFileAsync(sourcePath, parameters.Dir, parameters.Output);

                }
                catch (Exception ex)
                {
                    Logger.LogFile($"##### Error during file upload: {ex.Message}", "error");
                    // The exit code is 1 before diagnostics run, and it stays 1 whatever
                    // diagnostics return.
                    Environment.ExitCode = 1;

                    Logger.LogFile($"Running diagnostic tests...");

                    // Diagnostics run only after the upload has failed or run out of retries,
                    // which can take up to about 50 minutes of waiting.
                    int diagnosticResult = FtpDiagnostics.RunDiagnostics(parameters.Server, parameters.Id, parameters.Password);

                    // The step number is only logged, for reading the log. It is not used as the
                    // exit code.
                    Logger.LogFile($"Diagnostics completed. Return code: {diagnosticResult}");
                }
            }
            catch (Exception ex)
            {
                // Handle unhandled exceptions globally
                Logger.LogFile("##### Error: " + ex.Message, "error");
                // This catch covers errors from parsing or logging setup. Upload errors are
                // handled by the inner catch.
                Environment.ExitCode = 1;
            }
        }
    }
}
