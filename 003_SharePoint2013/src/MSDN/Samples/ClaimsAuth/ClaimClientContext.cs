using System.Net;
using Microsoft.SharePoint.Client;

namespace MSDN.Samples.ClaimsAuth
{
    /// <summary>
    /// Factory for <see cref="ClientContext">client context</see> instances for use with SharePoint sites 
    /// using claims-based authentication.
    /// </summary>
    public static class ClaimClientContext
    {
        /// <summary>
        /// Gets the authenticated cookies to the given target site
        /// </summary>
        /// <param name="targetSiteUrl">URL</param>
        /// <returns>Null if authentication failed</returns>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl, int popUpWidth, int popUpHeight)
        {
            CookieCollection cookies = null;
            // The sign-in pop-up is disposed as soon as Show returns, whether or not sign-in
            // succeeded.
            using (ClaimsWebAuth ctxHelper = new ClaimsWebAuth(targetSiteUrl, popUpWidth, popUpHeight))
            {
                cookies = ctxHelper.Show();
            }

            return cookies;
        }

        public static ClientContext GetAuthenticatedContext(string targetSiteUrl)
        {
            return GetAuthenticatedContext(targetSiteUrl, 0, 0);
        }

        /// <summary>
        /// Get ClientContext for given claims-based target site. Method opens ActiveX component w/o menu in which the
        /// authentication experience takes place.
        /// </summary>
        /// <param name="targetSiteUrl">URL of target site</param>
        /// <param name="popUpWidth">Width of ActiveX component.</param>
        /// <param name="popUpHeight">Height of ActiveX component.</param>
        /// <returns>Pre-authorized <see cref="ClientContext"/> object.</returns>
        public static ClientContext GetAuthenticatedContext(string targetSiteUrl, int popUpWidth, int popUpHeight)
        {
            CookieCollection cookies = null;
            cookies = GetAuthenticatedCookies(targetSiteUrl, popUpWidth, popUpHeight);
            // No context is created without cookies, so callers must check for null.
            if (cookies == null)
                return null;
            ClientContext clientContext = new ClientContext(targetSiteUrl);

            try
            {

                // The handler runs before every request of this context, and the same captured
                // cookie collection is reused for the context's whole lifetime.
                clientContext.ExecutingWebRequest += (sender, e) =>
                {
                    // You get a chance here to modify the request beeing send to the server. Consider adding throttling or 
                    // a different user agent.
                    e.WebRequestExecutor.WebRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

                    // And add the valid cookie
                    e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                    // Each request gets a new container. CookieContainer.Add throws if a cookie
                    // has no domain.
                    foreach (Cookie cookie in cookies)
                        e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                };
            }
            catch
            {
                // Releases the context before rethrowing; the bare throw keeps the original stack
                // trace.
                if (clientContext != null)
                    clientContext.Dispose();
                throw;
            }
            return clientContext;
        }
    }
}
