using System;
using System.IO;

/// <summary>
/// Writes every message to &lt;path&gt;/log/ftp-put.txt and echoes it in colour to the console,
/// prefixed with the process id.
/// </summary>
public static class Logger
{
    /// <summary>
    /// The first write of each run adds a blank line so separate runs stay apart in the shared log
    /// file.
    /// </summary>
    private static bool isFirstLog = true;

    /// <summary>
    /// If LogFile runs before SetConfig, the log goes to a relative "log" folder and the id prints
    /// as "[]".
    /// </summary>
    private static string path = string.Empty;  // Default to empty string if not passed
    private static string processId = string.Empty; // Default to index 0 if not passed

    /// <summary>
    /// Empty values fall back to the current directory and "0".
    /// </summary>
    public static void SetConfig(string centralPath, string processIndex)
    {
        // Use the passed centralPath or default to the current directory if not passed
        if (string.IsNullOrEmpty(centralPath))
            path = System.Environment.CurrentDirectory;
        else
            path = centralPath;

        // Use the passed processIndex or default to index 0 if not passed
        if (string.IsNullOrEmpty(processIndex))
            processId = "0";
        else
            processId = processIndex;
    }

    // Method to set isFirstLog state
    public static void SetIsFirstLog(bool isFirst)
    {
        isFirstLog = isFirst;
    }

    // Write log message to a file
    public static void LogFile(string message, string messageType = "normal", bool isPassword = false)
    {
        try
        {
            // The log folder is created on demand on each call.
            string logDirectory = Path.Combine(path, "log");
            if (!Directory.Exists(logDirectory))
                Directory.CreateDirectory(logDirectory);

            string logFile = Path.Combine(logDirectory, "ftp-put.txt");
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Check if the message is a password and use asterisks if true
            string logMessage = string.Empty;
            if (isPassword)
            {
                // The message must contain '='. Otherwise the index throws, and the catch below
                // reports it to the console only. The mask keeps the length: "password = abc"
                // becomes "***".
                string maskedPassword = new string('*', message.Split('=')[1].Trim().Length);
                logMessage = $"{timestamp} [{processId}] password = {maskedPassword}";
            }
            else
            {
                logMessage = $"{timestamp} [{processId}] {message}";
            }

            // Check if this is the first log and if the file exists
            if (!File.Exists(logFile))
            {
                // Every message is prefixed with a newline, so the file starts with an empty line
                // and never ends with one.
                File.WriteAllText(logFile, Environment.NewLine + logMessage);
                isFirstLog = false;
            }
            else
            {
                // This is only the blank separator line. The message itself is appended below.
                if (isFirstLog)
                {
                    File.AppendAllText(logFile, Environment.NewLine);
                    isFirstLog = false;
                }

                // Append the message with a newline character
                File.AppendAllText(logFile, Environment.NewLine + logMessage);
            }

            // Display log on the console
            switch (messageType)
            {
                // Only "normal", "success" and "error" reach the console. Any other type is
                // written to the file only.
                case "normal":
                    if (isPassword)
                    {
                        string maskedPassword = new string('*', message.Split('=')[1].Trim().Length);
                        message = $"password = {maskedPassword}";
                    }
                    LogMessage(message, "normal");
                    break;
                case "success":
                    LogSuccess(message);
                    break;
                case "error":
                    LogError(message);
                    break;
            }

        }
        catch (Exception ex)
        {
            // Failures to write the log never propagate to the caller and appear only on the
            // console.
            LogError($" ##### Error: Failed to write log: {ex.Message}");
        }
    }

    // Normal log (Cyan label, White text)
    public static void LogMessage(string message, string messageType = "normal")
    {
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // Print timestamp in gray and cyan label
        Console.ForegroundColor = ConsoleColor.DarkGray;
        // The leading "\r" returns to column 0, so this line writes over an unterminated progress
        // line.
        Console.Write("\r" + timestamp + "  ");
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write($"[{processId}] ");

        // Print message
        Console.ForegroundColor = ConsoleColor.White;

        switch (messageType)
        {
            case "normal":
                Console.Write(message + "\n");
                break;
            // Masks the whole message. LogFile never passes this type, since it masks before
            // calling.
            case "password":
                string maskedMessage = new string('*', message.Length);
                Console.Write(maskedMessage + "\n");
                break;
        }
        Console.ResetColor();
    }

    // Success log (Cyan label, Green text)
    public static void LogSuccess(string message)
    {
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // Print timestamp in gray and cyan label
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write("\r" + timestamp + "  ");
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write($"[{processId}] ");

        // Print message in green
        Console.ForegroundColor = ConsoleColor.Green;
        Console.Write(message + "\n");
        Console.ResetColor();
    }

    // Error log (Cyan label, Red text)
    public static void LogError(string message)
    {
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // Print timestamp in gray and cyan label
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write("\r" + timestamp + "  ");
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write($"[{processId}] ");

        // Print message in red
        Console.ForegroundColor = ConsoleColor.Red;
        Console.Write(message + "\n");
        Console.ResetColor();
    }



    // LogOverwrite function to overwrite the last line of the console
    public static void LogOverwrite(string message)
    {
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // Print timestamp in gray and cyan label
        Console.ForegroundColor = ConsoleColor.DarkGray;
        // There is no trailing newline, so the next LogOverwrite replaces this line in place.
        Console.Write("\r" + timestamp + "  ");
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write($"[{processId}] ");

        // Print message in green
        Console.ForegroundColor = ConsoleColor.Green;
        // A null message prints as an empty line after the prefix.
        Console.Write(message ?? "");
        Console.ResetColor();
    }

    // Function to print command name with cyan color
    public static void PrintCommandName(string command)
    {
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write(command);
    }

    // Function to print parameter name with gray color
    public static void PrintParameterWithFlag(string parameter, string value, string flag)
    {
        Console.ForegroundColor = ConsoleColor.Gray;
        Console.Write(parameter);

        // value yellow
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.Write(value);

        // mandatory or optional flag
        Console.ForegroundColor = ConsoleColor.Green;
        Console.Write($"{flag} ");
    }

}
