namespace readit.Data
{
    /// <summary>
    /// The web service's address and credentials; ServiceBase and LocaleURL point at the service
    /// on this machine.
    /// </summary>
    public static class Constants
    {
        public const string Username = "SERVICE_USER_PLACEHOLDER";
        public const string Password = "SERVICE_PASSWORD_PLACEHOLDER";

        public const string ServiceBase = "http://localhost:5180/";
        public const string LocaleURL = ServiceBase + "locales.json";

        public const string CatalogVersion = "2";
    }
}
