using System;
using System.Configuration;
using System.Net;

namespace UpdateCheck
{
    /// <summary>
    /// Reads the latest version's number from the address in the VersionAddress setting.
    /// </summary>
    public class UpdateSource
    {
        public delegate void CompleteCallback();
        public CompleteCallback completecallback;

        public string Version;

        public string VersionAddress = ConfigurationManager.AppSettings["VersionAddress"];

        /// <summary>
        /// Returns at once; when the download completes, on the caller's thread, Version is set
        /// and completecallback runs. A failed download sets nothing and calls nothing.
        /// </summary>
        public void CheckLatestVersionAsync()
        {
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    Version = e.Result.Trim();
                    completecallback();
                }
            };
            client.DownloadStringAsync(new Uri(VersionAddress));
        }
    }
}
