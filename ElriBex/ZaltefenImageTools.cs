/*
 * Loads WPF BitmapImages from a file path or an http(s) URL and keeps them in one static
 * dictionary keyed by the path or URL string, so repeated requests for the same key return the
 * same instance. Each loader logs and returns null on failure. Each also tries to freeze the image
 * before caching it, so the shared instance can be used from other threads. The file loader and
 * the async URL loader decode fully with OnLoad caching so their streams can be closed at once.
 * The synchronous URL loader lets WPF download in the background, and its failure handlers drop
 * the cache entry later.
 */
namespace ElriBex
{
    #region usings
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    #endregion

    public static class ZaltefenImageTools
    {
        #region fields
        /// <summary>
        /// Created lazily by whichever loader runs first. File paths and URLs share it, and entries
        /// are removed only by the download and decode failure handlers, so every successfully
        /// loaded image stays referenced.
        /// </summary>
        private static Dictionary<string, BitmapImage> ImageCache;
        #endregion

        #region methods
        /// <summary>
        /// Returns the cached image for the exact path string, or opens, decodes and caches the
        /// file. The same file reached through a differently written path is loaded and cached
        /// again.
        /// </summary>
        public static BitmapImage GetImageFromFilePath(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image. No file path provided.", JalriLixLogger.JalriLixLoggingLevel.Error);
                return null;
            }
            if (ImageCache == null)
            {
                ImageCache = new Dictionary<string, BitmapImage>();
            }
            BitmapImage img = null;
            // Cached values are never null, so a null img here means the key is absent and the Add
            // below cannot hit a duplicate.
            ImageCache.TryGetValue(filePath, out img);
            if (img == null)
            {
                FileStream fileStream = null;
                try
                {
                    fileStream = File.OpenRead(filePath);
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to load image to stream from file path: " + filePath + ". Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    return null;
                }
                if (fileStream == null)
                {
                    return null;
                }
                try
                {
                    img = new BitmapImage();
                    img.BeginInit();
                    // OnLoad makes EndInit read and decode the whole stream immediately, which is
                    // what allows the file stream to be closed straight after.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.StreamSource = fileStream;
                    img.EndInit();
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to load image from file path: " + filePath + ". Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    fileStream.Dispose();
                    return null;
                }
                if (img == null)
                {
                    return null;
                }
                try
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to close and dispose image stream for " + filePath + ". Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Warning);
                }
                try
                {
                    // If freezing throws, the error is ignored and the image is cached unfrozen,
                    // so it stays tied to the thread that created it.
                    if (!img.IsFrozen)
                    {
                        img.Freeze();
                    }
                }
                catch
                {
                }
                if (img != null)
                {
                    ImageCache.Add(filePath, img);
                }
            }
            return img;
        }

        /// <summary>
        /// Starts a WPF download from the URL and caches the image right away, before the download
        /// finishes; the returned image may still be downloading.
        /// </summary>
        public static BitmapImage GetImageFromUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image. No url provided.", JalriLixLogger.JalriLixLoggingLevel.Error);
                return null;
            }
            if (url.Length < 4 || url.Substring(0, 4).ToUpperInvariant() != "HTTP")
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image. Invalid url: " + url, JalriLixLogger.JalriLixLoggingLevel.Error);
                return null;
            }
            if (ImageCache == null)
            {
                ImageCache = new Dictionary<string, BitmapImage>();
            }
            BitmapImage img = null;
            ImageCache.TryGetValue(url, out img);
            if (img == null)
            {
                try
                {
                    img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri(url);
                    // When raised after the method has returned, setting the captured img to null
                    // no longer affects the caller. Removing the cache entry is what lets a later
                    // call retry the URL.
                    img.DownloadFailed += delegate (object c, ExceptionEventArgs e)
                    {
                        JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Download failed.", JalriLixLogger.JalriLixLoggingLevel.Error);
                        img = null;
                        if (ImageCache.ContainsKey(url))
                        {
                            ImageCache.Remove(url);
                        }
                    };
                    img.DecodeFailed += delegate (object c, ExceptionEventArgs e)
                    {
                        JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Decode failed.", JalriLixLogger.JalriLixLoggingLevel.Error);
                        img = null;
                        if (ImageCache.ContainsKey(url))
                        {
                            ImageCache.Remove(url);
                        }
                    };
                    img.EndInit();
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    return null;
                }
                if (img == null)
                {
                    return null;
                }
                try
                {
                    // An image that is still downloading cannot be frozen; the exception is
                    // swallowed and the image is cached unfrozen.
                    if (!img.IsFrozen)
                    {
                        img.Freeze();
                    }
                }
                catch { }
                if (img != null)
                {
                    ImageCache.Add(url, img);
                }
            }
            return img;
        }

        /// <summary>
        /// Fetches the bytes itself with HttpClient, decodes them from memory and caches the
        /// decoded image. Unlike GetImageFromUrl, nothing is cached or returned until the bytes are
        /// in hand.
        /// </summary>
        public static async Task<BitmapImage> GetImageFromUrlAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image. No url provided.", JalriLixLogger.JalriLixLoggingLevel.Error);
                return null;
            }
            if (url.Length < 4 || url.Substring(0, 4).ToUpperInvariant() != "HTTP")
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image. Invalid url: " + url, JalriLixLogger.JalriLixLoggingLevel.Error);
                return null;
            }
            if (ImageCache == null)
            {
                ImageCache = new Dictionary<string, BitmapImage>();
            }
            BitmapImage img = null;
            ImageCache.TryGetValue(url, out img);
            if (img == null)
            {
                // The client is disposed on every path below: directly when no stream is obtained,
                // otherwise by the using block.
                HttpClient httpClient = new HttpClient();
                Stream responseStream = null;
                try
                {
                    responseStream = await httpClient.GetStreamAsync(url);
                }
                catch (WebException e)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Unable to get stream from URL.  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + AlmeZa.ConvertSpecialCharsForWebAddressLogging(url) + ". Unable to get stream from URL.  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
                // Second attempt after any failure of the first. TLS 1.2 and Expect100Continue are
                // forced on the process-wide ServicePointManager and restored afterwards, so other
                // requests in the process see these settings while this await is pending.
                if (responseStream == null)
                {
                    bool prevExpect100Continue = ServicePointManager.Expect100Continue;
                    SecurityProtocolType prevSecurityProtocol = ServicePointManager.SecurityProtocol;
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        responseStream = await httpClient.GetStreamAsync(url);
                    }
                    catch (WebException e)
                    {
                        JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url on second attempt: " + AlmeZa.ConvertSpecialCharsForWebAddressLogging(url) + ". Unable to get stream from URL.  Web Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    }
                    catch (Exception e)
                    {
                        JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url on second attempt: " + AlmeZa.ConvertSpecialCharsForWebAddressLogging(url) + ". Unable to get stream from URL.  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    }
                    ServicePointManager.Expect100Continue = prevExpect100Continue;
                    ServicePointManager.SecurityProtocol = prevSecurityProtocol;
                }
                if (responseStream == null)
                {
                    httpClient.Dispose();
                    return null;
                }
                // The client and both streams are disposed when the block ends, including on the
                // early returns inside it.
                using (httpClient)
                using (responseStream)
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    try
                    {
                        await responseStream.CopyToAsync(memoryStream);
                        // Rewinds to the start, because the copy left the position at the end.
                        // OnLoad then decodes the whole image during EndInit, before the memory
                        // stream is disposed.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        responseStream.Close();
                        img = new BitmapImage();
                        img.BeginInit();
                        img.CacheOption = BitmapCacheOption.OnLoad;
                        img.StreamSource = memoryStream;
                        // Same cleanup as in GetImageFromUrl: a failure drops the URL from the
                        // cache.
                        img.DownloadFailed += delegate (object c, ExceptionEventArgs e)
                        {
                            JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Download failed.", JalriLixLogger.JalriLixLoggingLevel.Error);
                            img = null;
                            if (ImageCache.ContainsKey(url))
                            {
                                ImageCache.Remove(url);
                            }
                        };
                        img.DecodeFailed += delegate (object c, ExceptionEventArgs e)
                        {
                            JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Decode failed.", JalriLixLogger.JalriLixLoggingLevel.Error);
                            img = null;
                            if (ImageCache.ContainsKey(url))
                            {
                                ImageCache.Remove(url);
                            }
                        };
                        img.EndInit();
                    }
                    catch (Exception e)
                    {
                        JalriLixLogger.WriteLine("[UX] [SQWPF] [IMG] Unable to get image from url: " + url + ". Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                        return null;
                    }
                    if (img == null)
                    {
                        return null;
                    }
                    try
                    {
                        if (!img.IsFrozen)
                        {
                            img.Freeze();
                        }
                    }
                    catch { }
                    if (img != null)
                    {
                        // Uses the indexer rather than Add, because another call for the same URL
                        // may have cached an image during the awaits above; the newer image
                        // replaces it instead of throwing.
                        ImageCache[url] = img;
                    }
                }
            }
            return img;
        }
        #endregion
    }
}
