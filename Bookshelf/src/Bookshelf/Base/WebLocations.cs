namespace Bookshelf.Base
{
    using System;
    using System.Xml;

    /// <summary>
    /// The addresses of the services and pages, as the book services name them (&lt;locations&gt;&lt;LandingUrl&gt;...).
    /// A value the server leaves out is empty.
    /// </summary>
    public class WebLocations
    {
        private readonly XmlElement fLocations;
        private readonly Exception fError;

        internal WebLocations(XmlElement inLocations, Exception inError)
        {
            fLocations = inLocations;
            fError = inError;
        }

        /// <summary>Why the locations could not be fetched, or null.</summary>
        public Exception Error
        {
            get { return fError; }
        }

        public string LandingUrl { get { return Get("LandingUrl"); } }
        public string HelpUrl { get { return Get("HelpUrl"); } }
        public string OnlineUrl { get { return Get("OnlineUrl"); } }
        public string NotesUrl { get { return Get("NotesUrl"); } }
        public string StoreUrl { get { return Get("StoreUrl"); } }
        public string CrashUrl { get { return Get("CrashUrl"); } }
        public string SupportUrl { get { return Get("SupportUrl"); } }
        public string UserUrl { get { return Get("UserUrl"); } }
        public string ForgotUrl { get { return Get("ForgotUrl"); } }
        public string PrivacyUrl { get { return Get("PrivacyUrl"); } }
        public string FeedbackUrl { get { return Get("FeedbackUrl"); } }
        public string BuyBookUrl { get { return Get("BuyBookUrl"); } }
        public string ActivationHelpUrl { get { return Get("ActivationHelpUrl"); } }
        public string EventsUrl { get { return Get("EventsUrl"); } }
        public string ScoresUrl { get { return Get("ScoresUrl"); } }
        public string LicenseAgreementUrl { get { return Get("LicenseAgreementUrl"); } }
        public string RegistrationUrl { get { return Get("RegistrationUrl"); } }
        public string CoversUrl { get { return Get("CoversUrl"); } }
        public string LicenseUrl { get { return Get("LicenseUrl"); } }
        public string VerificationKey { get { return Get("VerificationKey"); } }

        private string Get(string inName)
        {
            XmlNode node = fLocations == null ? null : fLocations.SelectSingleNode(inName);
            return node == null ? string.Empty : node.InnerText.Trim();
        }
    }
}
