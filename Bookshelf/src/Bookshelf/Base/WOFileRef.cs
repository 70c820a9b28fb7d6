/*
 * Wraps a file path and works out facts about it on every access: existence, extension, name, root
 * and volume label. It also exposes static application folders and switches the picture book's
 * brand through Module1. The folder properties create their directory each time they are read.
 */
namespace Bookshelf.Base
{
  public class WOFileRef
    {
    private string fFilePath;

    public WOFileRef(string path)
    {
      fFilePath = path;
    }

    public static void SetAsJalreRioBrand()
    {
      unsafe
      {
        // Applies to the object returned by Module1.GetPictureBook, so the last brand setter
        // called wins.
        Module1.SetBrand( Module1.GetPictureBook( ), dorrezo.BrandInfo.BrandT.vsBrand );
      }
    }

    public static void SetAsBridenexBrand()
    {
      unsafe
      {
        Module1.SetBrand( Module1.GetPictureBook( ), dorrezo.BrandInfo.BrandT.elsBrand );
      }
    }

    public string FullPath
    {
      get { return fFilePath; }
    }

    public bool Exists
    {
      get { return System.IO.File.Exists(fFilePath); }
    }

    public string Extension
    {
      // For "C:\b\x.epub" this gives "epub"; a path with no extension gives an empty string.
      get { return System.IO.Path.GetExtension(fFilePath).TrimStart('.'); }
    }

    public string FileNameNoExtension
    {
      get { return System.IO.Path.GetFileNameWithoutExtension(fFilePath); }
    }

    public string RootFolderName
    {
      // A relative path is first resolved against the current directory, so its root is that
      // directory's drive.
      get { return System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(fFilePath)); }
    }

    public string VolumeName
    {
      get
      {
        try
        {
          // DriveInfo and VolumeLabel can throw, for example for a drive that is not ready; any
          // exception becomes an empty label.
          return new System.IO.DriveInfo(RootFolderName).VolumeLabel;
        }
        catch (System.Exception)
        {
          return string.Empty;
        }
      }
    }

    #region folders

    public static string UserDataFolder
    {
      get { return Folder(System.Environment.SpecialFolder.ApplicationData, "Bookshelf"); }
    }

    public static string UserBooksFolder
    {
      get { return Folder(System.Environment.SpecialFolder.ApplicationData, "Bookshelf", "Books"); }
    }

    public static string SharedBooksFolder
    {
      get { return Folder(System.Environment.SpecialFolder.CommonApplicationData, "Bookshelf", "Books"); }
    }

    public static string HelpFolder
    {
      get { return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Help"); }
    }

    /// <summary>The folder books are downloaded to: the default content folder preference.</summary>
    public static string DefaultLibraryFolder
    {
      get { return WViewerPrefs.Shared.DefaultContentFolderPath; }
    }

    public static string LicenseFile
    {
      // Reading this creates the user data folder through Folder, but not the file itself.
      get { return System.IO.Path.Combine(UserDataFolder, "licenses.dat"); }
    }

    /// <summary>
    /// Each name is appended as one more path segment. CreateDirectory does nothing when the folder
    /// already exists, so repeated reads are harmless.
    /// </summary>
    private static string Folder(System.Environment.SpecialFolder inRoot, params string[] inNames)
    {
      string path = System.Environment.GetFolderPath(inRoot);
      foreach (string name in inNames)
      {
        path = System.IO.Path.Combine(path, name);
      }
      System.IO.Directory.CreateDirectory(path);
      return path;
    }

    #endregion
  }
}
