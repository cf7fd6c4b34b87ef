using System.IO;
using Turbine.IO;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.IO.Android
{
    /// <summary>
    /// Provides utility methods for accessing assets.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The specifics are abstracted away from the caller.
    /// </para>
    /// <para>
    /// The Android 'Apk Expansion' files are managed transparent to the
    /// native calls.
    /// </para>
    /// </remarks>
    public class FileUtils : IFileReader
    {
        private readonly AndroidJavaClass nativeFileUtils;
        private readonly ILogger log;

        public FileUtils(ILogManager logManager = null)
        {
            // logManager defaults to null, in which case nothing is logged.
            log = logManager?.GetLogger<FileUtils>();
            nativeFileUtils = new AndroidJavaClass("com.turbine.io.FileUtils");
        }

        public void ReadAllBytes(string path, byte[] buffer, int offset, int count)
        {
            log?.Trace("ReadAllBytes: {0}", path);

            var allBytes = AndroidUtils.Invoke("ReadAllBytes", () =>
           {
               // The native side reports failure through getLastError rather than an exception, so
               // it is read straight after readFile on the same attached thread.
               var bytes = nativeFileUtils.CallStatic<byte[]>("readFile", path);
               var error = nativeFileUtils.CallStatic<string>("getLastError");
               if (!string.IsNullOrEmpty(error))
               {
                   throw new IOException(error);
               }

               return bytes;
           });

            // Copies only the first count bytes into buffer from offset; the buffer must hold
            // offset plus count bytes, and the file must have at least count bytes.
            System.Array.Copy(allBytes, 0, buffer, offset, count);
        }
    }
}
