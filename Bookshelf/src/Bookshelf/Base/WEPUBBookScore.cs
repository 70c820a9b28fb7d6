using System;
using System.IO;

namespace Bookshelf.Base
{
    /// <summary>
    /// The reader's answers to a book's quizzes: reported scores are kept per book in the user's data folder, and
    /// asked-for scores come back as the script that hands them to the page.
    /// </summary>
    public class WEPUBBookScore
    {
        private readonly string fISBN;
        private readonly string fXPath;
        private readonly Guid fGuid;

        public event Action<string, string, Guid> GotScores;

        public WEPUBBookScore(string inISBN, string inXPath, Guid inGuid)
        {
            fISBN = inISBN;
            fXPath = inXPath;
            fGuid = inGuid;
        }

        public WEPUBBookScore(string inISBN)
            : this(inISBN, string.Empty, Guid.Empty)
        {
        }

        private static string Folder
        {
            get { return Path.Combine(WOFileRef.UserDataFolder, "Scores"); }
        }

        private string FilePath
        {
            get { return Path.Combine(Folder, string.Join("_", fISBN.Split(Path.GetInvalidFileNameChars())) + ".json"); }
        }

        /// <summary>Forgets every book's scores (they belong to the reader who signs out).</summary>
        public static void SignOut()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }

        public void ReportScores(string inJSON)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, inJSON ?? string.Empty);
        }

        /// <summary>Answers with the kept scores (or null when none) as a script for the page at the request's XPath.</summary>
        public void GetScores(string inRequestJSON)
        {
            string scores = File.Exists(FilePath) ? File.ReadAllText(FilePath) : "null";
            Action<string, string, Guid> handler = GotScores;
            if (handler != null)
            {
                handler(scores, fXPath, fGuid);
            }
        }
    }
}
