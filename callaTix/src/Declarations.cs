/*
 * Declares shared types for the callaTix namespace. Delegate types fix the signatures of callbacks
 * for logins, file pickers, printing, email, error dialogs and echo settings. RenviDexAction is
 * passed to OpenWithRenviDex, OptionalAttributes is a bit-flag set, and Constants holds string
 * keys. None of it runs by itself: any method with a matching signature can be assigned to a
 * variable of a delegate type and invoked through it.
 */
#region NAMESPACES

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

#endregion

#region DELEGATES
namespace callaTix
{
    /// <summary>
    /// Each delegate fixes only a return type and parameter list. Changing a signature here breaks
    /// every method assigned to a variable of that type.
    /// </summary>
    public delegate bool CheckLogin(string userGuid);
    public delegate bool CheckMileVioLogin(string userGuid);
    public delegate string CourtFile(string browserAgent);
    public delegate string[] CourtMultipleFiles(string browserAgent, bool allowMultiSelection);
    public delegate string CreateFile(string ext, string name, string user, string apiHost);
    public delegate int EchoRetention();
    public delegate bool Echoing();
    /// <summary>
    /// The last four parameters are all strings (addresses, subject, html, plainText), so an
    /// assigned method that swaps any two of them still compiles.
    /// </summary>
    public delegate object Email(List<callaTix.Models.EmailAttachment> documents, string addresses,
            string subject, string html, string plainText);
    public delegate System.Security.Cryptography.X509Certificates.X509Certificate2 GetCert();
    public delegate DateTime GetCreatedTime(string filePath);
    public delegate string GetCurrentHost();
    public delegate string GetFileStorageLocation();
    public delegate IEnumerable<Tuple<string, string>> GetFileTypes();
    public delegate string GetImportedWebSitesInfo(bool shortForm, string extensionId);
    public delegate string GetRenviDexUserName();
    public delegate string GetStoredAccessToken();
    public delegate string GetStoredMileVioUserId();
    public delegate bool GetUseMapi();
    public delegate bool IsOpen(string filePath);
    public delegate bool IsSessionLocked();
    public delegate bool OpenWithRenviDex(string envelope, int docNum,
              int version, RenviDexAction action);
    public delegate object PrintFile(string filepath, int copies, string batch);
    public delegate List<object> SelectForImport(bool selectFolder, bool jsonFormat);
    public delegate bool SetEchoLocation(string filePath);
    public delegate bool SetEchoRetention(int days);
    public delegate bool SetUseMapi(bool useMapi);
    public delegate bool ShowCustomErrorMessage(string errorMessage);
    public delegate void ShowErrorMessage(string errorMessage);
    public delegate void ShowInvalidRenviDexUserErrorMessage();
    public delegate string ShowLoginForm(bool tryObtainToken);
    public delegate void ShowSingleErrorMessage(string errorMessage);
    public delegate string Version();
    public delegate bool WriteExtendedAttributes(string filePath, string id, string version);
    public delegate bool renviDexAvailable();
    public delegate IEnumerable<string> renviDexExtensionList();
}
#endregion

namespace callaTix
{
    /// <summary>
    /// Explicit values pin Edit to 0, Open to 1 and Print to 2, so int casts stay stable if members
    /// are reordered; default(RenviDexAction) is Edit.
    /// </summary>
    public enum RenviDexAction
    {
        Edit = 0,
        Open = 1,
        Print = 2
    }

    /// <summary>
    /// Apart from the alias pairs below, each member is a distinct power of two, so members combine
    /// with |; Favorite | Hold is 1024 + 2048 = 3072, and ToString on it prints both names.
    /// </summary>
    [Flags]
    public enum OptionalAttributes
    {
        None = 0,
        AllowAttachmentCount = 1,
        AllowCheckedOutState = 2,
        CheckedOutBy = 4,
        EmailAttributes = 8,
        IncludeAcls = 16,
        DeletedStatus = 32,
        HoverTip = 64,
        Descriptions = 128,
        StandardAttributes = 256,
        StatusAttributes = 512,
        Favorite = 1024,
        Hold = 2048,
        EchoAllowed = 4096,
        Source = 8192,
        Versions = 16384,
        DispNames = 32768,
        /// <summary>
        /// DisplayNames repeats the value 32768 of DispNames, so the two names test and combine
        /// identically, and ToString shows only one of them for that bit.
        /// </summary>
        DisplayNames = 32768,
        WopiSrc = 65536,
        DocAttachments = 131072,
        CustomAttributes = 262144,
        Sync = 524288,
        Locations = 1048576,
        Containers = 2097152,
        Ancestors = 4194304,
        ContainerInfo = 8388608,
        DefaultCabinet = 16777216,
        FullCustomAttributeDefinition = 33554432,
        FCAD = 33554432,
        IncludeRepositoryInformation = 268435456,
        IncludeCabinetInformation = 536870912
    }
}

namespace callaTix
{
    /// <summary>
    /// Constants are inlined into calling assemblies at build time, so changing a value here takes
    /// effect only in callers that are rebuilt.
    /// </summary>
    public static class Constants
    {
        public const string USER = "User";
        public const string ACCESS_TOKEN = "Access-Token";
        public const string API_HOST = "Api-Host";
        public const string API_HOST_SCHEMA = "Api-Host-Schema";
        public const string LOCAL_DOCUMENT_LIST = "LocalDocumentList";
        public const string MULTI_USER = "Multiuser";
        public const string E_ID = "eId";
        public const string FAKE_ACCESS_TOKEN_FOR_EXTENSION = "Fake_Access_Token";
        public const string BROWSER_AGENT = "browser-Agent";
    }
}
