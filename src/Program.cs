/*
 * Scans the subfolders of each configured folder for a request and response file pair, and reports
 * each pair to the console and to one results log under the output directory. Main reads the
 * settings, deletes the last run's log, then walks each subfolder in turn. ReadResponseFile and
 * logMessage both append to that log through the shared outputDirectory field, so Main must set
 * that field before either runs.
 */
using System;
using System.Configuration;
using System.IO;

namespace ConsoleApp1
{
    class Program
    {
        public static string outputFile;
        public static string outputDirectory;
        static void Main(string[] args)
        {
            string reqFile;
            string rspFile;
            // dirsToMonitor is a ';'-separated list, and each of its subfolders is checked for one
            // request/response pair. Empty entries, as from a trailing ';', are skipped.
            string[] dirs = ConfigurationManager.AppSettings.Get("dirsToMonitor").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            outputDirectory= ConfigurationManager.AppSettings.Get("outputDirectory");
            outputFile = Path.Combine(outputDirectory, @"Logs\BenLinkResponseFileResults.txt");
            // logMessage only appends, so deleting the old log first leaves only this run's
            // results in it.
            if (File.Exists(outputFile)) { File.Delete(outputFile); }

            foreach (string dir in dirs)
            {
                // Only the immediate subfolders are checked, not deeper ones.
                DirectoryInfo[] subdirs = new DirectoryInfo(dir).GetDirectories();
                foreach (DirectoryInfo di in subdirs)
                {
                    rspFile = Path.Combine(di.FullName, "benlink.rsp1");
                    reqFile = Path.Combine(di.FullName, "benlink.req1");
                    if (File.Exists(reqFile))
                    {
                        FileInfo fi = new FileInfo(reqFile);
                        logMessage(string.Format("{0} Creation time {1}", fi.FullName, fi.CreationTime), outputDirectory);
                    }                  
                    if (File.Exists(rspFile))
                    {
                        ReadResponseFile(rspFile);
                    }
                    else
                    {
                        logMessage(string.Format("{0} Does Not exist.", rspFile), outputDirectory);
                    }
                }
            }
        }
        /// <summary>
        /// The message always reaches the console first. Any failure to create the Logs folder or
        /// append to the file is printed and swallowed, so the scan continues. An empty path
        /// resolves Logs against the current directory.
        /// </summary>
        public static void logMessage(string logMessage, string path="" )
        {
            Console.WriteLine(logMessage);
            try
            { 

                Directory.CreateDirectory(Path.Combine(path, "Logs"));

              using (StreamWriter w = File.AppendText(Path.Combine(path, "Logs\\BenLinkResponseFileResults.txt")))
                {
                    w.WriteLine(logMessage);
                    w.Flush();
                }
              
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        static string ReadResponseFile(string filename)
        {
            // Set once printable text has been copied, so that only the first byte of each run of
            // other bytes becomes a single ';'. Bytes that come before any text add nothing.
            bool firstExtra = false;
            byte[] fileBytes = File.ReadAllBytes(filename);
            // Each input byte adds at most one output byte, so a buffer the size of the input
            // cannot overflow. Its unused zero tail is trimmed as '\0' below.
            byte[] respBytes = new byte [fileBytes.Length];
            int count = 0;
            // Bytes 32 to 122 are kept, so '{' through '~' are dropped with the control bytes. For
            // example, "AB\r\nC" becomes "AB;C", and a trailing "\r\n" leaves a trailing ';'.
            for (int x = 0; x < fileBytes.Length; x++)
                if (fileBytes[x] > 31 && fileBytes[x] < 123)
                {
                    respBytes[count++] = fileBytes[x];
                    firstExtra = true;
                }
                else
                {
                    if(firstExtra)
                    {
                        firstExtra = false;
                        respBytes[count++] = (byte)';';
                    }
                }
            FileInfo fi = new FileInfo(filename);
            logMessage(string.Format("{0} Creation time {1}->{2}", fi.FullName, fi.CreationTime, System.Text.Encoding.ASCII.GetString(respBytes).TrimEnd('\0')), outputDirectory);            
            return string.Format("{0}->{1}",filename, System.Text.Encoding.ASCII.GetString(respBytes).TrimEnd('\0'));
        }
    }
}
