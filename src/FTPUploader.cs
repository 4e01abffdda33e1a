using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

/// <summary>
/// Uploads one file over plain FTP, creating missing remote folders first. Transient failures are
/// retried.
/// </summary>
public class FTPUploader
{
    // Max number of retry attempts
    private const int MaxRetryAttempts = 6;

    // Delay between retries (10 minutes)
    private const int RetryDelayMilliseconds = 600000;

    // Connection settings passed in the constructor
    private string _ftpServer { get; set; }
    private string _ftpUsername { get; set; }
    private string _ftpPassword { get; set; }

    // Constructor to set these values
    public FTPUploader(string ftpServer, string ftpUsername, string ftpPassword)
    {
        // Assign the values passed during instantiation
        _ftpServer = ftpServer;
        _ftpUsername = ftpUsername;
        _ftpPassword = ftpPassword;
    }



    /// <summary>
    /// Each attempt repeats the folder checks and the upload. Up to 6 attempts with 5 waits of 10
    /// minutes between them, so about 50 minutes of waiting at worst.
    /// </summary>
    public async Task UploadFileAsync(string filePath, string ftpUri, string outputFileName)
    {
        int attempt = 0;
        // Joined once before the loop, so retries do not prefix the server again. With a null Dir
        // this gives "server/", which uploads to the server root.
        ftpUri = _ftpServer + "/" + ftpUri;

        // The loop ends by break on success or by a rethrow. No path exits silently after the last
        // attempt.
        while (attempt < MaxRetryAttempts)
        {
            try
            {
                await PerformUploadAsync(filePath, ftpUri, outputFileName);
                break; // Exit loop after success
            }
            catch (WebException ex)
            {
                attempt++;

                // Only FTP replies are classified. Other WebExceptions, such as connection or name
                // failures with no FTP response, are always retried.
                if (ex.Response is FtpWebResponse response)
                {
                    FtpStatusCode statusCode = response.StatusCode;
                    // CR and LF are removed so the server reply fits on one log line.
                    string statusDescription = response.StatusDescription.Replace("\n", "").Replace("\r", "");

                    // Check for and handle recoverable errors
                    if (IsRecoverableError(statusCode))
                    {
                        Logger.LogFile($"Recoverable error on attempt {attempt}: {statusCode} - Retrying...");

                        if (attempt >= MaxRetryAttempts)
                        {
                            Logger.LogFile($"Failed to upload the file after {MaxRetryAttempts} attempts.", "error");
                            // A bare throw keeps the original WebException and its stack for the
                            // caller in Main.
                            throw;
                        }
                    }
                    else
                    {
                        // Log and handle unrecoverable errors (don't retry)
                        Logger.LogFile($"##### Error: {statusCode} - {statusDescription}. Aborting upload.", "error");
                        // Codes outside IsRecoverableError abort on the first attempt with no
                        // wait.
                        throw; // Abort without retrying
                    }
                }
                else
                {
                    // Log generic failure and handle retries
                    Logger.LogFile($"Upload failed on attempt {attempt}: {ex.Message}", "error");

                    if (attempt >= MaxRetryAttempts)
                    {
                        Logger.LogFile($"Failed to upload the file after {MaxRetryAttempts} attempts.", "error");
                        throw;
                    }
                }

                // Wait before retrying
                Logger.LogFile($"Waiting for 10 minutes before retrying...");
                await Task.Delay(RetryDelayMilliseconds);
            }
        }
    }

    // Helper function to identify if the FTP error is recoverable
    private bool IsRecoverableError(FtpStatusCode statusCode)
    {
        // Codes in this list are retried, including 550 (ActionNotTakenFileUnavailable), which is
        // also what FTPDirectoryExists treats as "folder missing".
        switch (statusCode)
        {
            case FtpStatusCode.ServiceTemporarilyNotAvailable:
            case FtpStatusCode.DataAlreadyOpen:
            case FtpStatusCode.ServiceNotAvailable:
            case FtpStatusCode.CantOpenData:
            case FtpStatusCode.ConnectionClosed:
            case FtpStatusCode.ActionNotTakenFileUnavailableOrBusy:
            case FtpStatusCode.ActionAbortedLocalProcessingError:
            case FtpStatusCode.ActionNotTakenInsufficientSpace:
            case FtpStatusCode.ActionNotTakenFileUnavailable:
                return true; // Recoverable issue
        }

        return false; // Default to non-recoverable for any other errors
    }

    /// <summary>
    /// One attempt: ensure the folders, stream the file, then read the final server reply.
    /// </summary>
    private async Task PerformUploadAsync(string filePath, string ftpUri, string outputFileName)
    {
        if (!ftpUri.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
        {
            ftpUri = "ftp://" + ftpUri; // Add "ftp://" prefix if missing
        }

        // Extract just the file name from the input file path
        var fileInfo = new FileInfo(filePath);
        string fileName = fileInfo.Name; // Clean response name containing only the file name

        // Sort folders first
        Uri ftpUriObj = new Uri(ftpUri);
        string directoryUri = ftpUriObj.GetLeftPart(UriPartial.Path).TrimEnd('/'); // Get the directory part of the URI

        // Check if the directory exists, create if not (aka mkdir -p)
        EnsureDirectoryExists(directoryUri);

        // Add file name to the path
        ftpUri = ftpUri.TrimEnd('/') + "/" + outputFileName; // Append full file URI

        // Create FTP request to upload the file
        var request = (FtpWebRequest)WebRequest.Create(ftpUri);  // Construct FTP URI
        request.Method = WebRequestMethods.Ftp.UploadFile;
        request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
        request.EnableSsl = false;  // Plain FTP without SSL
        request.UseBinary = true;
        request.UsePassive = true;

        // Set the content length to the file size
        request.ContentLength = fileInfo.Length;

        Logger.LogFile($"Starting upload of {fileName} ({fileInfo.Length:N0} bytes)", "success");

        // Upload file in chunks with progress logging
        byte[] buffer = new byte[4096];
        // With a 4096-byte buffer, a 10,000-byte file is sent as 4096, 4096 and 1808 bytes,
        // logging 40.96%, 81.92% and then the finished line.
        int bytesRead = 0;
        long totalBytesUploaded = 0;
        long totalBytes = fileInfo.Length;

        // An empty file never enters the loop, so the progress division by a zero totalBytes is
        // never reached.
        using (FileStream fileStream = fileInfo.OpenRead())
        using (Stream requestStream = await request.GetRequestStreamAsync())
        {
            while ((bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await requestStream.WriteAsync(buffer, 0, bytesRead);
                totalBytesUploaded += bytesRead;

                // Calculate the progress
                double progress = (double)totalBytesUploaded / totalBytes * 100;

                // Log progress and overwrite previous console line
                if (totalBytesUploaded < totalBytes)
                {
                    // Progress lines have no newline so the next one writes over them. The final
                    // line ends with "\n" to keep it.
                    Logger.LogOverwrite($"Uploaded {totalBytesUploaded:N0}/{totalBytes:N0} bytes ({progress:F2}%)");
                }
                else
                {
                    Logger.LogOverwrite($"Uploaded finished {totalBytes:N0}/{totalBytes:N0} bytes\n");
                }
            }
        }

        // Get the FTP response after upload
        using (var response = (FtpWebResponse)await request.GetResponseAsync())
        {
            // The response is read only after the request stream is disposed. Closing that stream
            // completes the data transfer.
            string statusDescription = response.StatusDescription.Replace("\n", "").Replace("\r", "");
            Logger.LogFile($"Upload Status: {statusDescription}", "success");
        }
    }



    private void EnsureDirectoryExists(string directoryUri)
    {
        try
        {
            string[] folders = directoryUri.Replace("ftp://", "").Split('/');
            string currentPath = "ftp://" + folders[0];

            for (int i = 1; i < folders.Length; i++)
            {
                currentPath += "/" + folders[i];
                if (!FTPDirectoryExists(currentPath))
                {
                    CreateDirectory(currentPath);
                }
            }
        }
        catch
        {
            throw;
        }
    }




    // Check if the FTP directory exists
    private bool FTPDirectoryExists(string directoryUri)
    {
        // A directory listing is used as an existence probe. Only 450 and 550 mean "missing". Any
        // other error propagates into UploadFileAsync's retry handling.
        try
        {
            // Attempt to list the directory contents
            var request = (FtpWebRequest)WebRequest.Create(directoryUri);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);

            using (var response = (FtpWebResponse)request.GetResponse())
            {
                // If we can list the directory contents without issues, the directory exists
                return true;
            }
        }
        catch (WebException ex)
        {
            var ftpResponse = ex.Response as FtpWebResponse;
            if (ftpResponse != null && (ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailableOrBusy || ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable))
            {
                // This indicates the folder does not exist
                return false;
            }
            else
            {
                // Some other error occurred
                throw;
            }
        }
    }


    // Create the directory on the FTP server
    private void CreateDirectory(string directoryUri)
    {
        // Failure is logged here and rethrown, so the upload attempt fails before any data is
        // sent.
        try
        {
            var request = (FtpWebRequest)WebRequest.Create(directoryUri);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);

            using (var response = (FtpWebResponse)request.GetResponse())
            {
                var statusDescription = response.StatusDescription.Replace("\n", "").Replace("\r", "");
                Logger.LogFile($"Folder Created: {statusDescription}", "success");
            }
        }
        catch (Exception ex)
        {
            Logger.LogFile($"Failed to create folder: {ex.Message}", "error");
            throw;
        }
    }
}
