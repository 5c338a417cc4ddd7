/*
 * Uploads a local file to an FTP server, and downloads a remote file to disk, using FtpWebRequest
 * with binary, passive transfers and no proxy. UploadFile builds its own request, sends the whole
 * file in one write and returns the server's status text. DownloadFile gets its request from
 * CreateFtpWebRequest and copies the response to a local file in fixed-size chunks.
 */
using System;
using System.IO;
using System.Net;

namespace Zalrorex
{
    public class FTPClass
    {
        public static string UploadFile(string FtpUrl, string fileName, string userName, string password, string UploadDirectory = ""/*SendTo Directory */)
        {
            string result = "";

            FileInfo fileInf = new FileInfo(fileName);
            FtpWebRequest reqFTP;
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(String.Format("{0}/{1}", UploadDirectory == "" ? FtpUrl : FtpUrl + "/" + UploadDirectory, fileInf.Name)));
            reqFTP.Proxy = null;
            reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
            reqFTP.Credentials = new NetworkCredential(userName, password);
            reqFTP.UseBinary = true;
            reqFTP.UsePassive = true;

            // read in file...
            byte[] fileContents = File.ReadAllBytes(fileName);
            // The whole file is held in memory, and its length is set before the request stream
            // opens. Nothing here catches exceptions, so failures from GetRequestStream or
            // GetResponse reach the caller.
            reqFTP.ContentLength = fileContents.Length;
            using (Stream writer = reqFTP.GetRequestStream())
            {
                writer.Write(fileContents, 0, fileContents.Length);
                writer.Close();
            }

            using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
            {
                result = response.StatusDescription;
            }
            return result;
        }

        void DownloadFile(string userName, string password, string ftpSourceFilePath, string localDestinationFilePath)
        {
            int bytesRead = 0;
            byte[] buffer = new byte[2048];

            FtpWebRequest request = CreateFtpWebRequest(ftpSourceFilePath, userName, password, true);
            request.Method = WebRequestMethods.Ftp.DownloadFile;

            using (WebResponse response = request.GetResponse())
            using (Stream reader = response.GetResponseStream())
            using (FileStream fileStream = new FileStream(localDestinationFilePath, FileMode.Create))
            {
                while (true)
                {
                    // Read returns 0 only at end of stream, which ends the loop. Each pass writes
                    // just the bytesRead bytes that were filled, so a short last chunk is not
                    // padded.
                    bytesRead = reader.Read(buffer, 0, buffer.Length);

                    if (bytesRead == 0)
                        break;

                    fileStream.Write(buffer, 0, bytesRead);
                }
                fileStream.Close();
            }
        }
        FtpWebRequest CreateFtpWebRequest(string ftpDirectoryPath, string userName, string password, bool keepAlive = false)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(ftpDirectoryPath));

            //Set proxy to null.
            request.Proxy = null;

            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = keepAlive;

            request.Credentials = new NetworkCredential(userName, password);

            return request;
        }
    }
}
