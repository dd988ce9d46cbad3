/*
 * Fetches the end-user license agreement as HTML, rewrites it for display, and shows it in a page
 * holding a web view. GetLegalDocument makes callers take turns on a static lock and keeps the
 * first non-blank download in a static field, so later pages reuse it without going to the
 * network. When no document is available, the constructor shows a translated connectivity message
 * instead. It adds an accept button only when the first-time flag in Settings is set and a
 * follow-up action exists; accepting clears that flag and runs the action.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

using Xamarin.Forms;

namespace TMM
{
    class LegalDocumentPage : ContentPage
    {
        /// <summary>
        /// This has no closing tag because it replaces the document's opening style tag. The
        /// document's own rules and closing tag then complete the same style element, after these
        /// rules.
        /// </summary>
        const string customCss = 
            @"<style type=""text/css"">
            body { padding:0px; margin:0px; font-family:'Open Sans',sans-serif; width:100%; height:100%; font-size:14px; }
            ol { line-height:1.6em; }
            h3, h4 { text-align:center; }
            #content { width:70%; margin:40px auto 60px auto; }
            #content a { color:#369; font-weight:700; overflow-wrap:break-word; word-wrap:break-word; -webkit-hyphens:auto; -ms-hyphens:auto; -moz-hyphens:auto; hyphens:auto; }
            #content li { padding-bottom:10px; }
            @media only screen and (max-device-width:480px) { #content { width:95%; margin:20px auto 30px auto; } }
            @media only screen and (max-device-width:320px) and (orientation:portrait) { #content { font-size:12px; } }
            ";

        /// <summary>
        /// Empty or whitespace means nothing is cached yet. A failed download stores null, which
        /// also counts as not cached, so the next call tries again.
        /// </summary>
        private static string cachedEULA = string.Empty;
        private static object threadAccess = new Object();

        /// <summary>
        /// Gets the legal document HTML if needed.
        /// The legal document is cached and protected by a static lock
        /// </summary>
        /// <returns>The legal document.</returns>
        public static string GetLegalDocument()
        {
            lock (threadAccess)
            {
                if (!string.IsNullOrWhiteSpace(cachedEULA)) 
                {
                    return cachedEULA; 
                }
                // This runs inside the lock, so concurrent callers wait for this one download
                // instead of each starting their own.
                cachedEULA = DownloadLegalDocument(); 
                if (!string.IsNullOrWhiteSpace(cachedEULA)) { return cachedEULA; }
            }
            // Reached only when the download failed or returned blank text.
            return null;
        }

        private static string DownloadLegalDocument()
        {
            LOG.D("Getting EULA");
            try
            {
                string eula;
                using (WebClient client = new WebClient())
                {
                    // Any exception from the request or from the rewriting below is caught and
                    // becomes a null result. The style substitution only acts when the tag appears
                    // exactly as written, with that quoting and spacing. Each non-ASCII character,
                    // such as é or a curly quote, becomes a single apostrophe.
                    eula = client.DownloadString(Constants.ServerUrl("https://legal.example/eula"));
                }

                // Remove HTML styling that makes the text appear too large to fit on one page
                eula = eula.Replace("<style type=\"text/css\">", customCss);

                // Replace unicode characters with ASCII equivalents to prevent corruption with some versions of Android WebView
                eula = Regex.Replace(eula, @"[^\u0000-\u007F]", "'");

                LOG.D("Got EULA");

                return eula;
            }
            catch (Exception)
            {
                LOG.D("Could not get EULA");
                return null;
            }
        }

        public LegalDocumentPage(Action nextTask)
        {
            var source = new HtmlWebViewSource();
            source.Html = GetLegalDocument();
            if (string.IsNullOrEmpty(source.Html))
            {
                // Clearing the action means the accept button is never added under the fallback
                // message, and the plain toolbar title is used.
                nextTask = null;
                source.Html = "missingNetworkConnectivity".Translate();
            }
            var innerStack = new StackLayout { Orientation = StackOrientation.Vertical };
            innerStack.HorizontalOptions = LayoutOptions.Fill;
            innerStack.VerticalOptions = LayoutOptions.Fill;
            innerStack.Children.Add(new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = source
            });
            var layout = innerStack;

            // The button appears only on first run and only when there is a document and an action
            // to continue to.
            if (ShowFirstTimeEula() && nextTask != null)
            {
                var buttonsStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                buttonsStack.HorizontalOptions = LayoutOptions.End;
                buttonsStack.VerticalOptions = LayoutOptions.End;
                layout.Children.Add(buttonsStack);
                buttonsStack.Children.Add(new Button
                {
                    Text = "accept".Translate(),
                    Padding = new Thickness(10, 0, 10, 0),
                    Command = new RelayCommand(o => {
                        LOG.I("EULA Accepted.");
                        // The flag is cleared before nextTask runs. A page built afterwards
                        // therefore reads it as false and shows no button.
                        DependencyService.Get<Settings>().ShowFirstTimeEula = false;
                        nextTask();
                    })
                });
                Title = "licenseAgreement".Translate();
            }
            else
            {
                Title = "toolbarTitle".Translate();
            }

            Content = layout;
        }

		public static bool ShowFirstTimeEula()
		{
            return DependencyService.Get<Settings>().ShowFirstTimeEula;
		}
    }
}
