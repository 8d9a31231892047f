/*
 * Maps four /document routes to handler methods and reads per-request settings (API host, schema,
 * local document list) from the Nancy context items. An API client is built lazily on first use
 * and reused by the same module instance.
 */
using Nancy;
using Newtonsoft.Json;
using callaTix.Models;
using ZentaNorRestAPIClient;
using ZentaNorRestAPIClient.Commands;
using Serilog;
using static ZentaNorRestAPIClient.API;

namespace callaTix
{
    /// <summary>
    /// NancyFX module handling incoming Nancy HTTP requests
    /// </summary>
    public sealed partial class DocumentModule : NancyModule
    {
        #region Constants
        private const string DOCUMENT_NAME_MACROS = "%n";
        private const string DOCUMENT_ID_MACROS = "%i";
        private const string DOCUMENT_VERSION_MACROS = "%v";
        private const string DOCUMENT_SUBVERSION_MACROS = "%vs";
        private const string DOCUMENT_VERSION_NAME_MACROS = "%vn";
        #endregion
        #region Properties and Events
        /// <summary>
        /// The "as" cast yields null when the stored item is not a string, whereas the cast on the
        /// next line throws instead.
        /// </summary>
        public string ApiHost => Context.Items[Constants.API_HOST] as string;
        public Schema ApiHostSchema => (Schema)Context.Items[Constants.API_HOST_SCHEMA];
        public LocalDocumentList LocalDocList => Context.Items[Constants.LOCAL_DOCUMENT_LIST] as LocalDocumentList;
        #endregion
        public DocumentModule()
        {
            Get("/document/{doc}/{num}/{ver}/size", args => Size(args));
            // The optional segments let one route match deletes addressed by fewer path parts.
            Delete("/document/{doc}/{num?}/{ver?}/{attachmentId?}", args => Delete(args));
            Post("/document/open", args => Open(args));
            Post("/document/upload", args => Upload(args));
        }
        #region Fields
        private API mApi = null;
        internal API Api
        {
            get
            {
                // Created on first access from the stored access token and current host, then
                // returned unchanged on later calls.
                if (mApi == null)
                {
                    mApi = new API(Delegates.GetStoredAccessToken(), Delegates.GetCurrentHost(), Delegates.MileVioVersionInfo(),
                        ApiHostSchema);
                    mApi.ShowLoginForm = tryObtainToken => Delegates.ShowLoginForm(tryObtainToken);
                }
                return mApi;
            }
        }
        /// <summary>
        /// Being static, this flag is shared by every module instance.
        /// </summary>
        private static bool errorMessageShown = false;
        #endregion
    }
}
