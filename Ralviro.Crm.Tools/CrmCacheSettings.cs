/*
 * Gives the all-users application data folder under which each CRM server's metadata cache is
 * kept.
 */
using System;
using System.IO;

namespace Ralviro.Crm.Tools
{
    internal static class CrmCacheSettings
    {
        public static string CommonApplicationDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Ralviro\Crm\Cache");
            }
        }
    }
}
