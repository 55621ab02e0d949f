using System;

namespace Bralavia.Database
{
    /// <summary>
    /// The site database as the host program sets it up once at start.
    /// </summary>
    public static class WGDB
    {
        /// <summary>
        /// Set by the host before anything reads the site's settings.
        /// </summary>
        public static string ConnectionString { get; set; }

        public static DateTime Now
        {
            get { return DateTime.Now; }
        }
    }

    public static class Misc_Database
    {
        /// <summary>
        /// The start of today's gaming day. The day opens at midnight, as in dbo.Opening.
        /// </summary>
        public static DateTime TodayOpening()
        {
            return WGDB.Now.Date;
        }
    }
}
