/*
 * Hosts an EO.WebBrowser view for a login flow and relays its navigation, URL, new-window and
 * load-failure events to the control's own events on the UI thread. Once the web engine is ready,
 * cookies are cleared but the fedIDAcct cookie is kept unless the OAuth URL carries whr=clear. The
 * ASP.NET session cookie returned for the OAuth URL is pinned onto later requests. A static map
 * lets the shared runtime exception handler rebuild a crashed view. Loaded creates or rebuilds the
 * native view, Unloaded disposes it, and WebViewReadyCommand runs when the view becomes ready, or
 * later if no command is bound yet.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ZentaNor.Login.Presentation.Properties;
using EO.Base;
using EO.WebBrowser;
using EO.WebEngine;
using ZentaNor.Login.Presentation.Infrastructure;
using ZentaNor.Login.Presentation.Tools;
using Serilog;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;

namespace ZentaNor.Login.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for LoginWebControl.xaml
    /// </summary>
    public partial class LoginWebControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Maps each live view to its owning control's RecreateWebView. It is static because
        /// Runtime_Exception is static and only gets the failing view as sender; entries are added
        /// when a view is made and removed on unload or replacement.
        /// </summary>
        private static Dictionary<EO.Wpf.WebView, Action> recreateWebViewActions = new Dictionary<EO.Wpf.WebView, Action>();


        public LoginWebControl()
        {
            // Subscribed before any view exists so that crashes of views created later reach the
            // static map.
            Runtime.Exception += Runtime_Exception;
            try
            {
                // Cookie clean-up needs a ready engine; if the engine is still starting, the work
                // moves to DefaultEngine_Started.
                if (Engine.Default.State == EngineState.Ready)
                {
                    // Passes true unconditionally, so the fedIDAcct cookie survives this first
                    // clean-up.
                    ClearCookies(preserveFedIdCookie: true);
                }
                else
                {
                    Engine.Default.Started += DefaultEngine_Started;
                }
            }
            catch (Exception)
            {
            }

            // The subscriptions below need WebView to be non-null, so they follow
            // InitializeComponent.
            InitializeComponent();

            recreateWebViewActions.Add(WebView, RecreateWebView);
            WebView.UrlChanged += WebViewUrlChanged;
            WebView.BeforeNavigate += WebViewBeforeNavigate;
            WebView.LoadCompleted += WebViewLoadCompleted;
            WebView.NewWindow += WebViewOnNewWindow;
            WebView.LoadFailed += WebViewOnLoadFailed;
            WebView.BeforeRequestLoad += WebView_BeforeRequestLoad;
            WebView.AfterReceiveHeaders += WebView_AfterReceiveHeaders;
            WebView.IsReadyChanged += WebView_IsReadyChanged;
            WebView.NeedClientCertificate += WebView_NeedClientCertificate;
            Loaded += LoginWebControl_Loaded;
            // Unload tears the view down: handlers are detached, the view is disposed, and its
            // recreate entry is dropped so the static map does not keep this control alive. A
            // later load builds a new view.
            Unloaded += (sender, args) =>
            {
                Runtime.Exception -= Runtime_Exception;
                Engine.Default.Started -= DefaultEngine_Started;
                if (WebView != null)
                {
                    WebView.UrlChanged -= WebViewUrlChanged;
                    WebView.BeforeNavigate -= WebViewBeforeNavigate;
                    WebView.LoadCompleted -= WebViewLoadCompleted;
                    WebView.NewWindow -= WebViewOnNewWindow;
                    WebView.LoadFailed -= WebViewOnLoadFailed;
                    WebView.BeforeRequestLoad -= WebView_BeforeRequestLoad;
                    WebView.AfterReceiveHeaders -= WebView_AfterReceiveHeaders;
                    WebView.IsReadyChanged -= WebView_IsReadyChanged;
                    WebView.NeedClientCertificate -= WebView_NeedClientCertificate;
                    WebView.Dispose();
                    if (recreateWebViewActions.ContainsKey(WebView))
                    {
                        recreateWebViewActions.Remove(WebView);
                    }

                    WebView = null;
                }
            };
        }

        /// <summary>
        /// Reads the fedIDAcct cookie first, flushes the store, deletes every cookie, then writes
        /// the saved one back, so with preserveFedIdCookie true only that cookie survives. Any
        /// exception is written to the console and rethrown; the constructor catches it, and on the
        /// background task it ends the task.
        /// </summary>
        private void ClearCookies(bool preserveFedIdCookie)
        {
            try
            {
                Cookie fedIdCookie = null;
                if (preserveFedIdCookie)
                {
                    // Re-stores FedIdCookie is exists once whr=clear has done its part
                    fedIdCookie = Engine.Default.CookieManager
                        .GetCookies(null, true)
                        .Get(FedIdKey);
                }

                // flush 
                Engine.Default.CookieManager.FlushCookieStore();

                //delete all cookies
                Engine.Default.CookieManager.DeleteCookies(null, null);

                if (fedIdCookie != null)
                {
                    Engine.Default.CookieManager.SetCookie(fedIdCookie);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs once, because it unsubscribes itself at the end. If OAuthUrl already asked for
        /// whr=clear, nothing is cleared here. Otherwise a pool thread polls every 300 ms until the
        /// engine leaves Starting, then clears only if it reached Ready. The preserve flag is read
        /// at that moment, so a whr=clear set in the meantime drops the fedIDAcct cookie as well.
        /// </summary>
        private void DefaultEngine_Started(object sender, EngineEventArgs e)
        {
            if (!isWhrClear)
            {
                Task.Run(() =>
                {
                    // Let WebEngine starts
                    while (Engine.Default.State == EngineState.Starting)
                    {
                        Thread.Sleep(300);
                    }

                    // Start WebEngine succeed, cache file is available for update.
                    if (Engine.Default.State == EngineState.Ready)
                    {
                        ClearCookies(!isWhrClear);
                    }
                });
            }

            Engine.Default.Started -= DefaultEngine_Started;
        }

        /// <summary>
        /// Answers a client certificate request from the personal store. For each trusted authority
        /// the server sends, certificates issued by that name are kept if they are valid now and
        /// list the enhanced key usage OID tested below. With no authorities, the whole store goes
        /// through the same date and usage filters. One pick in the dialog continues with that
        /// certificate; no candidates or a cancelled dialog fall through to continuing without one.
        /// </summary>
        private void WebView_NeedClientCertificate(object sender, NeedClientCertificateEventArgs e)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(StoreName.My);
                store.Open(OpenFlags.ReadOnly);
                var matchedCerts = new X509Certificate2Collection();

                foreach (var byteArray in e.TrustedAuthorities)
                {
                    // Each authority arrives as encoded bytes; its decoded name is matched against
                    // certificate issuers.
                    var dn = new X500DistinguishedName(byteArray);

                    var matchedFilteredCerts = store.Certificates
                        .Find(X509FindType.FindByIssuerDistinguishedName, dn.Name, true).GetEnumerator();

                    while (matchedFilteredCerts.MoveNext())
                    {
                        var cert = matchedFilteredCerts.Current;
                        if (cert.NotAfter <= DateTime.Now || cert.NotBefore >= DateTime.Now)
                        {
                            continue;
                        }
                        if (cert.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                            .Any(extension => extension.EnhancedKeyUsages.OfType<System.Security.Cryptography.Oid>()
                                .Any(oid => oid.Value.Equals("1.3.6.1.5.5.7.3.2"))))
                        {
                            matchedCerts.Add(cert);
                        }
                    }
                }

                if (e.TrustedAuthorities.Length == 0)
                {
                    var certificateCollection = store.Certificates.GetEnumerator();
                    while (certificateCollection.MoveNext())
                    {
                        var cert = certificateCollection.Current;
                        if (cert.NotAfter <= DateTime.Now || cert.NotBefore >= DateTime.Now)
                        {
                            continue;
                        }

                        if (cert.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                            .Any(extension => extension.EnhancedKeyUsages.OfType<System.Security.Cryptography.Oid>()
                                .Any(oid => oid.Value.Equals("1.3.6.1.5.5.7.3.2"))))
                        {
                            matchedCerts.Add(cert);
                        }
                    }
                }

                if (matchedCerts.Count > 0)
                {
                    // The dialog is owned by the parent window; EnsureHandle creates that window's
                    // handle if it does not exist yet.
                    var windowInteropHelper = new WindowInteropHelper(this.GetVisualParent<Window>());
                    var ownerHwnd = windowInteropHelper.EnsureHandle();

                    var selectedCerts = X509Certificate2UI.SelectFromCollection(matchedCerts,
                        Properties.Resources.LoginCertificateTitle,
                        string.Format(Properties.Resources.LoginCertificateMessageFormat, e.Host),
                        X509SelectionFlag.SingleSelection, ownerHwnd);

                    // SingleSelection yields one certificate, or none when the user cancels.
                    if (selectedCerts.Count == 1)
                    {
                        e.Continue(selectedCerts[0], null);
                        return;
                    }
                }
            }
            finally
            {
                // Closes the store on every path, including the early return after Continue.
                store?.Close();
            }

            e.ContinueWithoutCertificate();
        }

        private void WebView_IsReadyChanged(object sender, EventArgs e)
        {
            // Acts only on the change to ready; the change back to not ready does nothing.
            if (WebView.IsReady)
                //DispatcherPriority.Input to avoid post "dispatcher" call, while we want to execute the command just after "WebView_IsReadyChanged"
                if (Dispatcher?.CheckAccess() ?? true)
                {
                    ExecuteWebViewReadyCommand();
                }
                else
                {
                    Dispatcher.Invoke(ExecuteWebViewReadyCommand, DispatcherPriority.Input);
                }
        }

        /// <summary>
        /// Set when the view became ready before any WebViewReadyCommand was bound;
        /// WebViewReadyCommandChangedCallback consumes it.
        /// </summary>
        bool triggerWebViewReadyCommand = false;

        /// <summary>
        /// A bound command runs only if CanExecute(null) allows it; a refused command is not
        /// retried and sets no flag.
        /// </summary>
        private void ExecuteWebViewReadyCommand()
        {
            if (WebViewReadyCommand != null)
            {
                if (WebViewReadyCommand.CanExecute(null))
                    WebViewReadyCommand.Execute(null);
            }
            else
            {
                // WebViewReadyCommand hasn't been set yet. Setting up a flag that we need to trigger WebViewReadyCommand once it is set
                triggerWebViewReadyCommand = true;
            }
        }

        /// <summary>
        /// When a command is bound after the ready signal was missed, runs it once and clears the
        /// flag, so binding again later does not run it again. A null value or a non-command leaves
        /// the flag set.
        /// </summary>
        private static void WebViewReadyCommandChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var cmd = e.NewValue as ICommand;
            var webControl = d as LoginWebControl;

            if (cmd != null && webControl != null && webControl.triggerWebViewReadyCommand)
            {
                cmd.Execute(null);
                webControl.triggerWebViewReadyCommand = false;
            }
        }

        /// <summary>
        /// Runs for each request. It drops any encrypted_cookie and, once a session id has been
        /// captured, overwrites a differing ASP.NET_SessionId value with it: a request carrying A
        /// while B was captured is sent with B. With no captured id or no session cookie, the
        /// session cookie is left as it is.
        /// </summary>
        private void WebView_BeforeRequestLoad(object sender, BeforeRequestLoadEventArgs e)
        {
            var encryptedCookieKey = "encrypted_cookie";
            if (e.Request.Cookies.AllKeys.Any(key => key.Equals(encryptedCookieKey)))
                e.Request.Cookies.Remove(encryptedCookieKey);

            if (e.Request.Cookies.AllKeys.Contains(AspSessionIdKey) &&
                !string.IsNullOrEmpty(OAuthSessionId) &&
                !e.Request.Cookies[AspSessionIdKey].Value.Equals(OAuthSessionId))
            {
                e.Request.Cookies[AspSessionIdKey].Value = OAuthSessionId;
            }
        }

        /// <summary>
        /// Captures the session cookie set by the response to the OAuth URL, only while OAuthUrl is
        /// non-empty. URLs are compared after unescaping, so a %3D form and an = form of the same
        /// address match.
        /// </summary>
        private void WebView_AfterReceiveHeaders(object sender, ResponseEventArgs e)
        {
            if (manageAspSessionId &&
                Uri.UnescapeDataString(OAuthUrl).Equals(Uri.UnescapeDataString(e.Request.Url)) &&
                e.Response.Cookies.AllKeys.Contains(AspSessionIdKey))
                OAuthSessionId = e.Response.Cookies[AspSessionIdKey].Value;
        }

        /// <summary>
        /// These events are raised on the control's dispatcher thread, or inline when there is no
        /// dispatcher, by the forwarding handlers below.
        /// </summary>
        public event EventHandler<BeforeNavigateEventArgsWrapper> BeforeNavigate;

        public event EventHandler UrlChanged;
        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler<LoadFailedEventArgs> LoadFailed;

        public ICommand WebViewReadyCommand
        {
            get => (ICommand)GetValue(WebViewReadyCommandProperty);
            set => SetValue(WebViewReadyCommandProperty, value);
        }

        /// <summary>
        /// Changes go through WebViewReadyCommandChangedCallback, so a ready signal that came
        /// before the binding is not lost.
        /// </summary>
        public static readonly DependencyProperty WebViewReadyCommandProperty =
            DependencyProperty.Register("WebViewReadyCommand", typeof(ICommand), typeof(LoginWebControl),
                new PropertyMetadata(null, WebViewReadyCommandChangedCallback));

        /// <summary>
        /// Dispatcher.Invoke blocks the calling thread until subscribers return, so they handle the
        /// args while the engine still waits on the event.
        /// </summary>
        private void WebViewOnLoadFailed(object sender, LoadFailedEventArgs e)
        {
            if (Dispatcher?.CheckAccess() ?? true)
            {
                LoadFailed?.Invoke(sender, e);
            }
            else
            {
                Dispatcher.Invoke(() => { LoadFailed?.Invoke(sender, e); });
            }
        }

        private void WebViewOnNewWindow(object sender, NewWindowEventArgs e)
        {
            if (Dispatcher?.CheckAccess() ?? true)
            {
                NewWindow?.Invoke(sender, e);
            }
            else
            {
                Dispatcher.Invoke(() => { NewWindow?.Invoke(sender, e); });
            }
        }


        /// <summary>
        /// On first load the native view is created under the owning window. On a later load with
        /// an idle, empty, ready view, no IsReadyChanged event will fire again, so readiness is
        /// signalled here instead. A load after an unload, which disposed the view, builds a new
        /// one.
        /// </summary>
        private void LoginWebControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (WebView == null)
                {
                    // Unloaded removed this subscription, so it is restored before the rebuilt
                    // view can fail.
                    Runtime.Exception += Runtime_Exception;
                    RecreateWebView();
                }
                else if (!WebView.IsCreated)
                {
                    var windowInteropHelper = new WindowInteropHelper(this.GetVisualParent<Window>());
                    var ownerHwnd = windowInteropHelper.EnsureHandle();
                    WebView.Create(ownerHwnd);
                }
                else
                {
                    if (WebView.IsReady && !WebView.IsLoading && string.IsNullOrEmpty(WebView.Url))
                    {
                        if (Dispatcher?.CheckAccess() ?? true)
                        {
                            ExecuteWebViewReadyCommand();
                        }
                        else
                        {
                            Dispatcher.Invoke(ExecuteWebViewReadyCommand, DispatcherPriority.Input);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed load closes the hosting window; errors while closing are ignored, and
                // the original exception is logged at debug level.
                try
                {
                    (VisualParent.GetSelfAndAncestors().FirstOrDefault(a => a is Window) as Window)?.Close();
                }
                catch
                {
                }

                Log.Debug(ex, "LoginWebControl_Loaded Exception ");
            }
        }

        /// <summary>
        /// Replaces a crashed view with a new one at the same URL. The old view is detached and
        /// disposed before the new one is registered, so the static map never holds a disposed
        /// view. With no view left by an unload, the new one loads the control's Url.
        /// </summary>
        private void RecreateWebView()
        {
            var url = WebView != null ? WebView.Url : Url;
            if (WebView != null)
            {
                WebView.UrlChanged -= WebViewUrlChanged;
                WebView.BeforeNavigate -= WebViewBeforeNavigate;
                WebView.LoadCompleted -= WebViewLoadCompleted;
                WebView.NewWindow -= WebViewOnNewWindow;
                WebView.LoadFailed -= WebViewOnLoadFailed;
                WebView.BeforeRequestLoad -= WebView_BeforeRequestLoad;
                WebView.AfterReceiveHeaders -= WebView_AfterReceiveHeaders;
                WebView.IsReadyChanged -= WebView_IsReadyChanged;
                WebView.NeedClientCertificate -= WebView_NeedClientCertificate;
                WebView.Dispose();
                if (recreateWebViewActions.ContainsKey(WebView))
                {
                    recreateWebViewActions.Remove(WebView);
                }
            }

            // Registered in the map before Create and LoadUrl, so a crash during either one is
            // already routed back here.
            WebView = new EO.Wpf.WebView();
            recreateWebViewActions.Add(WebView, RecreateWebView);
            // WebControl is pointed at the new view so it no longer shows the disposed one.
            WebControl.WebView = WebView;
            WebView.UrlChanged += WebViewUrlChanged;
            WebView.BeforeNavigate += WebViewBeforeNavigate;
            WebView.LoadCompleted += WebViewLoadCompleted;
            WebView.NewWindow += WebViewOnNewWindow;
            WebView.LoadFailed += WebViewOnLoadFailed;
            WebView.BeforeRequestLoad += WebView_BeforeRequestLoad;
            WebView.AfterReceiveHeaders += WebView_AfterReceiveHeaders;
            WebView.IsReadyChanged += WebView_IsReadyChanged;
            WebView.NeedClientCertificate += WebView_NeedClientCertificate;
            if (!WebView.IsCreated)
            {
                var windowInteropHelper = new WindowInteropHelper(this.GetVisualParent<Window>());
                var ownerHwnd = windowInteropHelper.EnsureHandle();
                WebView.Create(ownerHwnd);
            }

            WebView.LoadUrl(url);
        }

        private void WebViewLoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            // Each completed load moves keyboard focus to WebControl.
            WebControl.Focus();
        }

        /// <summary>
        /// Static, so one handler serves all instances; exceptions from senders that are not views
        /// in the map are ignored.
        /// </summary>
        private static void Runtime_Exception(object sender, ExceptionEventArgs e)
        {
            if (sender is EO.Wpf.WebView webView && recreateWebViewActions.TryGetValue(webView, out var action))
                action();
        }

        private void WebViewBeforeNavigate(object sender, BeforeNavigateEventArgs e)
        {
            // Copies the navigation fields into a wrapper that also receives the original args, so
            // subscribers get a control-level type.
            var args =
                new BeforeNavigateEventArgsWrapper(e)
                {
                    OldUrl = e.OldUrl,
                    NewUrl = e.NewUrl,
                    FrameName = e.FrameName,
                    IsMainFrame = e.IsMainFrame,
                    IsRedirect = e.IsRedirect,
                    Method = e.Method,
                    NavigationType = e.NavigationType
                };

            if (Dispatcher?.CheckAccess() ?? true)
            {
                BeforeNavigate?.Invoke(sender, args);
            }
            else
            {
                Dispatcher.Invoke(() => { BeforeNavigate?.Invoke(sender, args); });
            }
        }

        private void WebViewUrlChanged(object sender, EventArgs e)
        {
            if (Dispatcher?.CheckAccess() ?? true)
            {
                UrlChanged?.Invoke(sender, e);
            }
            else
            {
                Dispatcher.Invoke(() => { UrlChanged?.Invoke(sender, e); });
            }
        }


        /// <summary>
        /// True while OAuthUrl is non-empty; it gates session id capture.
        /// </summary>
        private bool manageAspSessionId;

        private const string AspSessionIdKey = "ASP.NET_SessionId";
        private const string FedIdKey = "fedIDAcct";
        /// <summary>
        /// Matched anywhere in OAuthUrl, ignoring case.
        /// </summary>
        private const string WhrClearParameter = "whr=clear";
        /// <summary>
        /// Set by OAuthUrlChangedCallback; while it is true, engine start-up skips the cookie
        /// clean-up.
        /// </summary>
        private bool isWhrClear = false;

        public static readonly DependencyProperty OAuthUrlProperty =
            DependencyProperty.Register("OAuthUrl", typeof(string), typeof(LoginWebControl),
                new PropertyMetadata(null, OAuthUrlChangedCallback));

        /// <summary>
        /// Session id captured from the OAuth response. It is reset to empty on each OAuthUrl
        /// change, which stops the rewrite in WebView_BeforeRequestLoad until a new one is
        /// captured.
        /// </summary>
        private string OAuthSessionId;

        /// <summary>
        /// Each change resets session tracking and decides whr=clear mode. A URL containing
        /// WHR=Clear sets the flag and, while the runtime is up and the engine ready, deletes every
        /// fedIDAcct cookie at once. A null URL makes IndexOf yield null, which fails the &gt;= 0
        /// test and clears the flag.
        /// </summary>
        private static void OAuthUrlChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is LoginWebControl loginWebControl)
            {
                loginWebControl.OAuthSessionId = string.Empty;
                loginWebControl.manageAspSessionId = !string.IsNullOrEmpty(e.NewValue as string);

                if ((e.NewValue as string)?.IndexOf(
                        WhrClearParameter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    loginWebControl.isWhrClear = true;

                    if (!Runtime.HasShutdown && Engine.Default.State == EngineState.Ready)
                        Engine.Default.CookieManager.DeleteCookies(null, FedIdKey);
                }
                else
                {
                    loginWebControl.isWhrClear = false;
                }
            }
        }

        public string OAuthUrl
        {
            get => (string)GetValue(OAuthUrlProperty);
            set => SetValue(OAuthUrlProperty, value);
        }

        /// <summary>
        /// No default value is given, so Url starts as null.
        /// </summary>
        public static DependencyProperty UrlProperty = DependencyProperty.Register(
            nameof(Url),
            typeof(string),
            typeof(LoginWebControl),
            new UIPropertyMetadata(OnUrlChanged));

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        /// <summary>
        /// Loads the new value into the current view. With no view, RecreateWebView reads Url when
        /// the next Loaded rebuilds the view.
        /// </summary>
        private static void OnUrlChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as LoginWebControl)?.WebView?.LoadUrl((string)e.NewValue);
        }
    }
}
