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
  }
}
