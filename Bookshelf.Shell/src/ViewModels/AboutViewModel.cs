  using System;
  using System.Reflection;
  using Bookshelf.Base;
  using Bookshelf.Core.Interfaces;
  using Bookshelf.Shell.Properties;
  using Caliburn.Micro;
  using JalreRio.Core;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class AboutViewModel : Screen
    {
      public AboutViewModel( ILogEx log, IBrand brand, WAssetManager assetManager )
      {
        fLog = log;
        fBrand = brand;
        fAssetManager = assetManager;
        ViewAttached += OnViewAttached;
      }

      private void OnViewAttached( object sender, ViewAttachedEventArgs e )
      {
        DisplayName = string.Format(Resources.AboutTitle, fBrand.BrandName);
      }

      //* Interface -------------------------------------------------

      public string AutomationTitle => string.Format( Resources.DialogTitle, DisplayName );

	    public string AppVersion
	    {
		    get
		    {
			    string appBuild = string.Empty;

			    try
			    {
				    // Only the Build part of the assembly version is used. If reading it throws,
				    // the error is logged and an empty build string goes into the version format.
				    appBuild = Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
			    }
			    catch ( Exception ex )
			    {
				    fLog.Error( ex );
			    }

			    // The first version argument is a fixed literal; only the build number comes from
			    // the running assembly.
			    return string.Format( Resources.VersionInfo, "7.6.5", appBuild );
		    }
	    }

      public string RegisteredTo
      {
        get
        {
          // A name made only of whitespace trims to empty, so it shows the NotRegistered text
          // instead.
          string user = fAssetManager.LicensedUser.Trim();

          return !string.IsNullOrWhiteSpace( user ) ? string.Format( Resources.RegisteredTo, user ) : Resources.NotRegistered;
        }
      }

      public string RegisteredEmail
      {
        get
        {
          string email = fAssetManager.EmailAddress;
          // A null or whitespace-only address becomes an empty string, so bindings never receive
          // null.
          return !string.IsNullOrWhiteSpace(email) ? email : string.Empty;
        }
      }

      public string Credits => string.Format( Resources.WindowsCredits, "©" );

      public string Copyright => string.Format( Resources.Copyright, "©" );

      public string Trademarks => fBrand.Trademarks;

      private readonly ILogEx fLog;
      private readonly IBrand fBrand;
      private readonly WAssetManager fAssetManager;
    }
  }
