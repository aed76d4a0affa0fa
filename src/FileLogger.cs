/*
 * Appends lines of text to log files, with one static ReaderWriterLockSlim serializing every write
 * in the process. The default target path is static, so constructing any FileLogger changes where
 * the static WriteToFile writes for all callers.
 */
using System;
using System.IO;
using System.Threading;

namespace ObdaRel
{
    public class FileLogger
    {
        static ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Stays empty until an instance is constructed, so the static WriteToFile depends on a
        /// prior constructor call.
        /// </summary>
        static string logFilePath = String.Empty;
        public FileLogger(string filePath)
        {
            logFilePath = filePath;
        }
        public static void WriteToFile(string text)
        {
            _readWriteLock.EnterWriteLock();
            try
            {
                using (StreamWriter writer = File.AppendText(logFilePath))
                {
                    writer.WriteLine(text);
                    writer.Close();
                }
            }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }
        }
        public void WriteToFile(string text, string path)
        {
            _readWriteLock.EnterWriteLock();
            try
            {
                using (StreamWriter writer = File.AppendText(path))
                {
                    writer.WriteLine(text);
                    writer.Close();
                }
            }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }
        }
    }
}
