/*
 * Reads all cookies that the WinINet store holds for a URL, HttpOnly ones included, and returns
 * them as one string. GetCookie first calls the native InternetGetCookieEx with a 512-character
 * buffer. If that call fails, it retries once with a buffer of the size left in datasize. It
 * returns null when that size is negative or when the second call also fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MSDN.Samples.ClaimsAuth
{
    /// <summary>
    /// Reads the cookies stored for a URL, including HttpOnly cookies, from the WinINet cookie store.
    /// </summary>
    internal static class CookieReader
    {
        private const int INTERNET_COOKIE_HTTPONLY = 0x2000;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetGetCookieEx(
            string url,
            string cookieName,
            StringBuilder cookieData,
            ref int size,
            Int32 flags,
            IntPtr pReserved);

        public static string GetCookie(string url)
        {
            int datasize = 512;
            StringBuilder cookieData = new StringBuilder(datasize);
            bool success = InternetGetCookieEx(url, null, cookieData,
                                               ref datasize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
            if (!success)
            {
                // A negative size after a failed call ends the lookup with null, and no second
                // buffer is allocated.
                if (datasize < 0)
                    return null;
                // Too small a buffer
                cookieData = new StringBuilder(datasize);
                success = InternetGetCookieEx(
                                url, null, cookieData, ref datasize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
                if (!success)
                    return null;
            }
            return cookieData.ToString();
        }
    }
}
