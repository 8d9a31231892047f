namespace ZentaNor.Login.Presentation.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("ZentaNor.Login.Presentation.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to Select a certificate.</summary>
        public static string LoginCertificateTitle => ResourceManager.GetString("LoginCertificateTitle", Culture);

        /// <summary>Looks up a localized string similar to Select a certificate to sign in to {0}.</summary>
        public static string LoginCertificateMessageFormat => ResourceManager.GetString("LoginCertificateMessageFormat", Culture);
    }
}
