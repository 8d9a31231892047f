// Plain stand-in for the EO.WebBrowser engine (a browser engine that can't be had here): the types and
// members that ZentaNor.Login.Presentation's LoginWebControl and WebBrowserHelper use, enough to compile and run the code
// around them. It renders nothing and loads nothing: LoadUrl raises BeforeNavigate, and unless that
// cancels, records the address and raises UrlChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;
using EO.WebBrowser;

namespace EO.Wpf
{
    public class WebControl : ContentControl
    {
        public WebView WebView { get; set; }
    }

    public class WebView : IDisposable
    {
        public event EventHandler UrlChanged;
        public event EventHandler IsReadyChanged;
        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;
        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler<LoadFailedEventArgs> LoadFailed;
        public event EventHandler<BeforeRequestLoadEventArgs> BeforeRequestLoad;
        public event EventHandler<ResponseEventArgs> AfterReceiveHeaders;
        public event EventHandler<NeedClientCertificateEventArgs> NeedClientCertificate;

        public bool IsCreated { get; private set; }
        public bool IsReady { get; private set; }
        /// <summary>
        /// Fixed at false in this stub, which loads nothing; the EO engine reports true while a
        /// page is loading.
        /// </summary>
        public bool IsLoading => false;
        public string Url { get; private set; }

        /// <summary>
        /// The owner handle is ignored here, and the view becomes ready at once, raising
        /// IsReadyChanged before returning; EO creates its browser window under that owner.
        /// </summary>
        public void Create(IntPtr ownerHandle)
        {
            IsCreated = true;
            IsReady = true;
            IsReadyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Asks BeforeNavigate first; unless cancelled, the address becomes the view's URL.</summary>
        public void LoadUrl(string url)
        {
            var args = new BeforeNavigateEventArgs { OldUrl = Url, NewUrl = url, IsMainFrame = true, Method = "GET" };
            BeforeNavigate?.Invoke(this, args);
            if (!args.Cancel)
            {
                Url = url;
                UrlChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace EO.Base
{
    public class ExceptionEventArgs : EventArgs
    {
    }

    public static class Runtime
    {
        public static event EventHandler<ExceptionEventArgs> Exception;
        public static bool HasShutdown { get; private set; }
    }
}

namespace EO.WebEngine
{
    public enum EngineState
    {
        Stopped,
        Starting,
        Ready
    }

    public class EngineEventArgs : EventArgs
    {
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CookieCollection : List<Cookie>
    {
        public Cookie Get(string name) => this.FirstOrDefault(c => c.Name == name);
    }

    /// <summary>Keeps cookies in memory.</summary>
    public class CookieManager
    {
        private readonly CookieCollection cookies = new CookieCollection();

        /// <summary>
        /// The URL and includeHttpOnly are ignored here, so every stored cookie comes back whatever
        /// site it belongs to, unlike EO, which returns the cookies for the given URL.
        /// </summary>
        public CookieCollection GetCookies(string url, bool includeHttpOnly)
        {
            var copy = new CookieCollection();
            copy.AddRange(cookies);
            return copy;
        }

        public void FlushCookieStore()
        {
        }

        public void DeleteCookies(string url, string name) => cookies.RemoveAll(c => name == null || c.Name == name);

        public void SetCookie(Cookie cookie)
        {
            DeleteCookies(null, cookie.Name);
            cookies.Add(cookie);
        }
    }

    public class Engine
    {
        public static Engine Default { get; } = new Engine();

        public event EventHandler<EngineEventArgs> Started;
        public EngineState State { get; private set; }
        public CookieManager CookieManager { get; } = new CookieManager();

        public void Start()
        {
            State = EngineState.Ready;
            Started?.Invoke(this, new EngineEventArgs());
        }

        public void Stop() => State = EngineState.Stopped;
    }
}

namespace EO.WebBrowser
{
    public enum NavigationType
    {
        LinkClicked,
        Typed,
        Redirect,
        Other
    }

    public class BeforeNavigateEventArgs : EventArgs
    {
        public string OldUrl { get; set; }
        public string NewUrl { get; set; }
        public string FrameName { get; set; }
        public string Method { get; set; }
        public bool IsMainFrame { get; set; }
        public bool IsRedirect { get; set; }
        public NavigationType NavigationType { get; set; }
        public bool Cancel { get; set; }
    }

    public class RequestCookie
    {
        public string Value { get; set; }
    }

    public class RequestCookies : Dictionary<string, RequestCookie>
    {
        public string[] AllKeys => Keys.ToArray();
    }

    public class Request
    {
        public string Url { get; set; }
        public RequestCookies Cookies { get; } = new RequestCookies();
    }

    public class Response
    {
        public RequestCookies Cookies { get; } = new RequestCookies();
    }

    public class BeforeRequestLoadEventArgs : EventArgs
    {
        public Request Request { get; } = new Request();
    }

    public class ResponseEventArgs : EventArgs
    {
        public Request Request { get; } = new Request();
        public Response Response { get; } = new Response();
    }

    public class NeedClientCertificateEventArgs : EventArgs
    {
        public byte[][] TrustedAuthorities { get; set; } = new byte[0][];
        public string Host { get; set; }

        public void Continue(X509Certificate2 certificate, X509Certificate2Collection chain)
        {
        }

        public void ContinueWithoutCertificate()
        {
        }
    }

    public class LoadCompletedEventArgs : EventArgs
    {
    }

    public class LoadFailedEventArgs : EventArgs
    {
    }

    public class NewWindowEventArgs : EventArgs
    {
    }
}
