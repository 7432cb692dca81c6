using SolidFramework.Plumbing;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ObvaBex.Desktop.Extensions;
using SolidFramework.Configuration;
using SolidFramework.Interop;

namespace Obvabex.Desktop.Services
{
    /// <summary>
    /// Holds a named system-wide mutex for the lifetime of the object, so only one process at a
    /// time unpacks the native files. Dispose releases the mutex only if it was acquired.
    /// </summary>
    internal class ProcessLock : IDisposable
    {
        public ProcessLock(TimeSpan timeToWait)
        {
            try
            {
                // Asking for initial ownership means a process that creates the mutex owns it at
                // once and skips the wait. If the mutex already exists, _owned comes back false
                // and we wait below. The name is fixed, so every process using this class contends
                // for the same mutex.
                _globalMutex = new Mutex(true, "8843B55F-5F0B-4BC6-A9E6-4EE23AF0940E-[UnpackMutex]", out _owned);

                if (!_owned)
                {
                    try
                    {
                        // On timeout WaitOne returns false, and the constructor fails rather than
                        // let the caller go on without the lock.
                        _owned = _globalMutex.WaitOne(timeToWait);
                        if (!_owned)
                            throw new TimeoutException("Timed out after " + timeToWait);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex means the previous owner exited without releasing it.
                        // The wait still hands ownership to this thread, so it counts as acquired.
                        _owned = true;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                _globalMutex?.Dispose();
                // Any failure to create or wait on the mutex reaches the caller as an
                // InvalidOperationException that carries only the original message.
                throw new InvalidOperationException("Failed to acquire unpack Mutex, error: " + e.Message);
            }
        }

        public void Dispose()
        {
            // ReleaseMutex must run on the thread that acquired the mutex, and it throws if that
            // thread does not own it, hence the guard.
            if (_owned)
                _globalMutex.ReleaseMutex();
            _globalMutex?.Dispose();
            _globalMutex = null;
        }

        private Mutex _globalMutex;
        private bool _owned;
    }

    internal class CrossProcessLockFactory
    {
        internal static IDisposable CreateCrossProcessLock()
        {
            // Waits up to two minutes for another process to finish unpacking.
            return new ProcessLock(TimeSpan.FromMinutes(DefaultTimeoutInMinutes));
        }

        internal static IDisposable CreateCrossProcessLock(TimeSpan timespan)
        {
            return new ProcessLock(timespan);
        }

        private static int DefaultTimeoutInMinutes = 2;
    }

    /// <summary>
    /// API exposure for the SolidFramework processing resource installation
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// While true, FrameworkNeedsUnpacking() skips every disk check. Disposing any Extractor
        /// resets it to false.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Extracts compressed platform native resources into the given directory
        /// </summary>
        /// <param name="directory">Extraction directory</param>
        /// <param name="ticker">Passed in here is a <see cref="SolidFramework.Plumbing.ProgressTicker"/> instance.</param>
        public static void ExtractNativePlatform(string directory, object ticker)
        {
            // Unlike UnpackOnDemand, this extracts without taking the cross-process lock.
            using (Extractor extractor = new Extractor())
            {
                extractor.ExtractPlatform(directory, (ProgressTicker)ticker);
            }
            // Delete previously extracted crc file if it exists
            string crcFile = Path.Combine(directory, "SolidFramework.crc");
            if (System.IO.File.Exists(crcFile))
            {
                // Clearing the attributes first keeps File.Delete from failing on a read-only
                // file.
                System.IO.File.SetAttributes(crcFile, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(crcFile);
            }

            // The crc file receives the assembly's full display name (name, version, culture,
            // public key token), not a checksum.
            string assemblyVersion = typeof(SolidFramework.Configuration.Installer).Assembly.FullName.ToString();
            System.IO.File.WriteAllText(crcFile, assemblyVersion);
        }
        /// <summary>
        /// When true, the presence of the native dll alone is enough, and the version and hash
        /// checks are skipped.
        /// </summary>
        internal static bool UseExistingInstall { get; set; }
        /// <summary>
        /// Extracts compressed native resources of the framework, if needed, into the default extraction directory.
        /// The call can handle the request from certain running environments.
        /// </summary>
        /// <param name="ticker">A <see cref="SolidFramework.Plumbing.ProgressTicker"/> instance to track the progress
        /// of the extraction.</param>
        public static void UnpackOnDemand(ProgressTicker ticker)
        {
            // The check and the extraction both run inside the lock. A second process waits, then
            // finds the finished install instead of deleting the directory while it is still being
            // written.
            using (CrossProcessLockFactory.CreateCrossProcessLock())
            {
                if (FrameworkNeedsUnpacking())
                {
                    using (Extractor extractor = new Extractor())
                    extractor.ExtractPlatform(SolidFramework.Configuration.Installer.NativePlatformDirectory, ticker);
                }
            }
        }

        /// <summary>
        /// Checks whether the native SolidFramework dll exists in the given directory.
        /// </summary>
        /// <param name="directory">the native dll directory to check</param>
        /// <returns>True if the native dll exists, otherwise false</returns>
        private static bool SolidFrameworkNativeDllExists(string directory)
        {
            string dllName = Path.Combine(directory, "SolidFrameworkNative.dll");
            return System.IO.File.Exists(dllName);
        }

        public static bool FrameworkNeedsUnpacking()
        {
            if (initialized)
                return false;
            return FrameworkNeedsUnpacking(SolidFramework.Configuration.Installer.NativePlatformDirectory);
        }

        /// <summary>
        /// Checks run in this order: missing dll, opt-out, major/minor mismatch, missing hash file,
        /// differing hash text. Only major and minor are compared, so dll 5.2.1 with assembly 5.2.9
        /// passes.
        /// </summary>
        public static bool FrameworkNeedsUnpacking(string dllDir)
        {
            // Check if the native SF Dlls exist
            if (!SolidFrameworkNativeDllExists(dllDir))
                return true;

            if (UseExistingInstall)
                return false;

            // Determine the version of the compiled C# assembly
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Path.Combine(dllDir, "SolidFrameworkNative.dll"));
            System.Reflection.AssemblyName assemblyName = typeof(SolidFramework.Configuration.Installer).Assembly.GetName();
            int dllMajorVersion = fvi.FileMajorPart;
            int dllMinorVersion = fvi.FileMinorPart;

            // Compare Dll version with assembly version
            if (dllMajorVersion != assemblyName.Version.Major || dllMinorVersion != assemblyName.Version.Minor)
                return true;

            // Compare hash file with hash of SolidFramework
            string hashFilename = "SolidFramework.native.hash";

            string pathHashFile = Path.Combine(dllDir, hashFilename);
            // The hash file is written last during extraction, so its absence also catches an
            // extraction that stopped part way.
            if (!File.Exists(pathHashFile))
                return true;

            try
            {
                // If the resource is missing, GetManifestResourceStream returns null. That
                // failure, like any read error, is swallowed and reported as "no unpacking
                // needed".
                Stream stream = typeof(SolidFramework.Configuration.Installer).Assembly.GetManifestResourceStream(hashFilename);

                long length = stream.Length;
                byte[] buffer = new byte[length];
                stream.Read(buffer, 0, (int)length);
                stream.Close();
                var nativeHash = System.Text.Encoding.ASCII.GetString(buffer);

                string hashHashFile = File.ReadAllText(pathHashFile);
                // Compared as exact ASCII text with no trimming, so a trailing newline difference
                // counts as a mismatch.
                return nativeHash != hashHashFile;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Internal Extractor class that performs the actual extraction functionality
        /// </summary>
        internal class Extractor : IDisposable
        {
            /// <summary>
            /// False while ExtractPlatform runs. If disposal happens while it is still false, the
            /// partly extracted directory is deleted.
            /// </summary>
            private bool bExtractDone;
            private bool disposed;
            private string extractdir;

            public Extractor()
            {
                // Starts true so that disposing an Extractor that never extracted deletes nothing.
                bExtractDone = true;
                extractdir = string.Empty;
            }

            #region disposal

            /// <summary>
            /// Exceptions are swallowed because an exception escaping a finalizer terminates the
            /// process.
            /// </summary>
            ~Extractor()
            {
                try
                {
                    Dispose(false);
                }
                catch //no exception allowed
                {
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    // Reset on every disposal, whether or not the extraction succeeded.
                    initialized = false; // force framework initialization on the next call
                    if (bExtractDone == false && Directory.Exists(extractdir))
                        Directory.Delete(extractdir, true);
                    disposed = true;
                }
            }
            #endregion

            /// <summary>
            /// Changes the process-wide current directory while the native call runs, then restores
            /// it afterwards.
            /// </summary>
            private void BuildingFontCache(ProgressTicker ticker)
            {
                bool episodeStarted = false;

                var cd = System.Environment.CurrentDirectory;
                System.Environment.CurrentDirectory = SolidFramework.Configuration.Installer.NativePlatformDirectory;
                var ul = UnmanagedLibrary.Load(
                    Path.Combine(SolidFramework.Configuration.Installer.NativePlatformDirectory, "SecurePdfSDK.dll"));
                // If SecurePdfSDK.dll fails to load, font caching is skipped and no progress is
                // reported.
                if (ul != null)
                {
                    var fx = ul.GetFunction<CacheSystemFonts>("CacheSystemFonts");
                    // A non-zero newEpisode opens a new ticker episode, closing any open one
                    // first. A tick marks completion when progress equals progressMax.
                    fx?.Invoke((progress, progressMax, newEpisode) =>
                    {
                        if (newEpisode != 0)
                        {
                            if (episodeStarted)
                            {
                                ticker.EndEpisode();
                                episodeStarted = false;
                            }

                            ticker.RawLength = progressMax;
                            ticker.StartEpisode("BuildingFontCache");
                            episodeStarted = true;
                        }

                        ticker.RawTick(progress, progress == progressMax);
                    });

                    ul.Close();
                }

                // end last episode
                if (episodeStarted)
                    ticker.EndEpisode();

                System.Environment.CurrentDirectory = cd;
            }

            /// <summary>
            /// Both delegates are declared Cdecl to match the native exports. A mismatched
            /// convention corrupts the call stack.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate void LoadingFontsProgressDelegate(int progress, int progressMax, int newEpisode);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate NativeError CacheSystemFonts(LoadingFontsProgressDelegate callback);

            /// <summary>
            /// extracts the platform native library, all common files and configuration files from the manifest
            /// </summary>
            /// <param name="ticker">a <see cref="SolidFramework.Plumbing.ProgressTicker"/> instance to report the progress</param>
            public void ExtractPlatform(string directory, ProgressTicker ticker)
            {
                // Marked unfinished before the directory is touched, so any exception below leaves
                // Dispose to remove the partial install.
                bExtractDone = false;
                extractdir = directory;
                ticker?.StartSeason("W64");

                // Later paths are built by concatenation, so the directory must end with a
                // separator.
                if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    directory += Path.DirectorySeparatorChar;

                if (Directory.Exists(directory))
                {
                    // Check if the ConverterCoreLight.dll exists in the extraction directory and delete it first.
                    // Should it be locked, the existing installation is kept on disposal.
                    // Note that this needs to be done before the directory is deleted!
                    var coreDllFile = Path.Combine(directory, "ConverterCoreLight.dll");
                    if (File.Exists(coreDllFile))
                    {
                        bExtractDone = true;
                        File.Delete(coreDllFile);
                        bExtractDone = false;
                    }
                    Directory.Delete(directory, true);
                }

                // Common files are extracted first, then the 64-bit native platform, then the hash
                // file.
                Directory.CreateDirectory(directory);
                {
                    using Stream stream = typeof(SolidFramework.Configuration.Installer).Assembly.GetManifestResourceStream("SolidFramework.commonfiles.compressed");
                    GZip.Decompress(stream,
                        directory, "commonfiles.compressed", ticker);
                }
                {
                    ExtractPlatform(directory, "nativewindows64.compressed", ticker);
                }
                // save the native hash file into the extraction directory
                try
                {
                    // Failures while writing the hash file or building the font cache are
                    // swallowed, so the extraction still counts as complete.
                    string nativeHashFilename = "SolidFramework.native.hash";

                    Stream stream = typeof(SolidFramework.Configuration.Installer).Assembly.GetManifestResourceStream(nativeHashFilename);
                    long length = stream.Length;
                    byte[] buffer = new byte[length];

                    stream.Read(buffer, 0, (int)length);
                    stream.Close();

                    System.IO.File.WriteAllBytes(directory + nativeHashFilename, buffer);

                    // This will perform font caching on demand (if there are no cache files yet) and will notify the ticker of the progress
                    BuildingFontCache(ticker);
                }
                catch
                {
                }
                ticker?.EndSeason();
                // Set only after every step above has finished. From here on, Dispose keeps the
                // directory.
                bExtractDone = true;
            }

            private static void ExtractPlatform(string directory, string nativeFile, ProgressTicker ticker)
            {
                // Resource names take the form "SolidFramework." plus the file name.
                using Stream stream = typeof(SolidFramework.Configuration.Installer).Assembly.GetManifestResourceStream($"SolidFramework.{nativeFile}");
                GZip.Decompress(stream,
                    directory, nativeFile, ticker);
            }
        }
    }
}
