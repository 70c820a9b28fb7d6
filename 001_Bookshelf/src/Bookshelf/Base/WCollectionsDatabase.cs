namespace Bookshelf.Base
{
    using System;
    using System.IO;

    /// <summary>
    /// The user's collections file ("collections.xml" in the user's data folder): put aside per user at sign-out and
    /// brought back at the user's next sign-in.
    /// </summary>
    public static class WCollectionsDatabase
    {
        private static string Current
        {
            get { return Path.Combine(WOFileRef.UserDataFolder, "collections.xml"); }
        }

        private static string Archive(Guid inUser)
        {
            return Path.Combine(WOFileRef.UserDataFolder, "collections." + inUser.ToString("N") + ".xml");
        }

        public static void ArchiveCollectionsDatabase(Guid inUser)
        {
            Move(Current, Archive(inUser));
        }

        public static void RestoreCollectionsDatabase(Guid inUser)
        {
            Move(Archive(inUser), Current);
        }

        private static void Move(string inFrom, string inTo)
        {
            if (!File.Exists(inFrom))
            {
                return;
            }
            if (File.Exists(inTo))
            {
                File.Delete(inTo);
            }
            File.Move(inFrom, inTo);
        }
    }
}
