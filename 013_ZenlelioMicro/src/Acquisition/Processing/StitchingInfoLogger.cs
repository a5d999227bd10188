/*
 * Appends raw text to a file that is created or overwritten on construction. Each Log call
 * converts its text to ASCII bytes and writes them under a lock on the stream, so concurrent
 * callers do not interleave within one message. Write IOExceptions are swallowed, and no newline
 * is added, so callers must supply their own line breaks.
 */
using System;
using System.IO;
using System.Text;

namespace Zenlelio.Micro.Acquisition.Processing
{
    class StitchingInfoLogger : IDisposable
    {
        FileStream   fileStream;
        bool         isDisposed;

        public StitchingInfoLogger(string fileName) 
        {
            // FileMode.Create truncates any existing file with this name.
            fileStream = new FileStream(fileName, FileMode.Create);
        }

        public void Log(string str)
        {
            // ASCII encoding replaces characters outside 0–127, such as '°', with '?'.
            byte[] data = Encoding.ASCII.GetBytes(str);
            lock (fileStream)
            {
                try 
	            {	        
                    fileStream.Write(data, 0, data.Length);
	            }
	            catch (IOException) 
	            {
                    // Ignore
	            }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The isDisposed flag makes repeated Dispose calls do nothing.
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (fileStream != null) fileStream.Dispose();
                }
                fileStream = null;

                isDisposed = true;
            }
        }
        #endregion
    }
}
