using System;
using System.ComponentModel;
using System.Configuration;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Velrenor.VelrenorUpdateService
{
    /// <summary>
    /// Client proxy of the update web service, in the shape of a generated ASP.NET web-service
    /// proxy. Its address is the appSettings key "UpdateCheckService" of the IDE's config (default:
    /// the public service). Without a server there, the call completes with Error set.
    /// </summary>
    [WebServiceBinding(Name = "UpdateCheckServiceSoap", Namespace = "http://www.velrenor.example/")]
    public class UpdateCheckService : SoapHttpClientProtocol
    {
        private SendOrPostCallback checkForUpdatesOperationCompleted;

        private static readonly string ServiceUrl;

        /// <summary>
        /// The address is read before the first proxy is made: under Mono, making a web-service
        /// proxy starts System.Web's configuration, and AppSettings reads nothing after that.
        /// </summary>
        static UpdateCheckService()
        {
            ServiceUrl = ConfigurationManager.AppSettings["UpdateCheckService"] ??
                "http://www.velrenor.example/UpdateCheckService.asmx";
        }

        public UpdateCheckService()
        {
            this.Url = ServiceUrl;
        }

        public event CheckForUpdatesCompletedEventHandler CheckForUpdatesCompleted;

        /// <summary>Sends the request XML and returns the service's answer XML.</summary>
        [SoapDocumentMethod("http://www.velrenor.example/CheckForUpdates",
            RequestNamespace = "http://www.velrenor.example/", ResponseNamespace = "http://www.velrenor.example/")]
        public string CheckForUpdates(string request)
        {
            object[] results = this.Invoke("CheckForUpdates", new object[] { request });
            return (string)results[0];
        }

        /// <summary>
        /// Calls CheckForUpdates in the background and raises CheckForUpdatesCompleted, on the
        /// caller's synchronization context (a pool thread when it has none).
        /// </summary>
        public void CheckForUpdatesAsync(string request)
        {
            if (this.checkForUpdatesOperationCompleted == null)
            {
                this.checkForUpdatesOperationCompleted = new SendOrPostCallback(this.OnCheckForUpdatesOperationCompleted);
            }
            this.InvokeAsync("CheckForUpdates", new object[] { request }, this.checkForUpdatesOperationCompleted, null);
        }

        private void OnCheckForUpdatesOperationCompleted(object arg)
        {
            if (this.CheckForUpdatesCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.CheckForUpdatesCompleted(this, new CheckForUpdatesCompletedEventArgs(
                    invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    public delegate void CheckForUpdatesCompletedEventHandler(object sender, CheckForUpdatesCompletedEventArgs e);

    public class CheckForUpdatesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal CheckForUpdatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The answer XML; reading it after a failure throws the failure.</summary>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
