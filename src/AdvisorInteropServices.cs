/*
 * Declares P/Invoke signatures for user32 window lookup and messaging and for kernel32
 * geographic-location queries, with enums that carry the native GEOTYPE and GEOCLASS values.
 * UpdateSystemProperties passes the nation ID from GetUserGeoID to GetGeoInfo with GEO_ISO2, so
 * these enum values must match what Windows expects.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Resources;
using System.Management;
using System.IO.Compression;

namespace AdvisorUpgrade
{
    class AdvisorInteropServices
    {
        public enum SYSGEOTYPE : uint
        {
            GEO_NATION = 0x0001,
            GEO_LATITUDE = 0x0002,
            GEO_LONGITUDE = 0x0003,
            GEO_ISO2 = 0x0004,
            GEO_ISO3 = 0x0005,
            GEO_RFC1766 = 0x0006,
            GEO_LCID = 0x0007,
            GEO_FRIENDLYNAME = 0x0008,
            GEO_OFFICIALNAME = 0x0009,
            GEO_TIMEZONES = 0x000A,
            GEO_OFFICIALLANGUAGES = 0x000B
        }

        public enum SYSGEOCLASS : uint
        {
            GEOCLASS_NATION = 16,
            GEOCLASS_REGION = 14
        }

        public enum LANGID : ushort
        {
            NEUTRAL = 0,
            // ReSharper disable once InconsistentNaming
            en_US = 1033
        }
        
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetUserGeoID(SYSGEOCLASS GeoClass);

        /// <summary>
        /// GetGeoInfo writes at most cchData characters into lpGeoData, so callers pass the
        /// StringBuilder's capacity as cchData; language is an LCID that selects the language of
        /// the returned text.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetGeoInfo(int GeoId, SYSGEOTYPE GeoType,
            // ReSharper disable once InconsistentNaming
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpGeoData, int cchData, int language);
    }
}
