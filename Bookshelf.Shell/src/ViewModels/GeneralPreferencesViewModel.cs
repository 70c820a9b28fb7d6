/*
 * Backs the general page of the preferences dialog. Load copies values from the shared
 * WViewerPrefs into the page's properties, and Save writes them back and applies side effects: it
 * adds or removes content search paths on the asset manager, warns when the chosen folder is not
 * the writable one, and changes the process render mode. The download location is picked from
 * three option items whose PropertyChanged events feed OnContentLocationChanged, and the Custom
 * option opens a folder chooser. Both option lists are built lazily on first read, so the loop in
 * Load that reads BibliographicFormats also creates that list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;
using System.Windows.Threading;
using System.Media;
using System.Windows.Media;
using System.Windows.Interop;

namespace Bookshelf.Shell.ViewModels
{
  using Shell = Bookshelf.Shell;
  public class GeneralPreferencesViewModel : PreferencePageViewModel
  {
    private readonly ImageResource fImageResource;
    private readonly WAssetManager fAssetManager;

    /// <summary>
    /// Holds the render mode the process is currently using. Save compares SoftwareRendering
    /// against it so the mode is changed only when the user changes the setting.
    /// </summary>
    private bool fCurrentSoftwareRendering;

    private ReadOnlyCollection<OptionViewModel<ContentLocation>> fDownloadLocations;
    private ContentLocation fContentLocation;
    private string fContentLocationPath;
    private bool fIsCustomDownloadLocation;

    private ReadOnlyCollection<OptionViewModel<WBibliographicFormatEnum>> fBibliographicFormats;
    private OptionViewModel<WBibliographicFormatEnum> fBibliographicFormat;

    public GeneralPreferencesViewModel(WViewerPrefs prefs, ImageResource imageResource, WAssetManager assetManager)
      : base(prefs)
    {
      fImageResource = imageResource;
      fAssetManager = assetManager;

      Image = fImageResource.General32;
      Label = Shell.Properties.Resources.General;

      // ProcessRenderMode is a process-wide WPF setting, so this reads the mode in effect for
      // every window.
      fCurrentSoftwareRendering = RenderOptions.ProcessRenderMode == System.Windows.Interop.RenderMode.SoftwareOnly;
      SoftwareRendering = fCurrentSoftwareRendering;
    }

    public string DownloadLocation
    {
      get { return fContentLocationPath; }
      private set
      {
        // Null and unchanged paths are ignored, so no notification fires for them.
        if (value != null && !value.Equals(fContentLocationPath))
        {
          fContentLocationPath = value;
          NotifyOfPropertyChange(() => DownloadLocation);
        }
      }
    }

    public bool IsCustomDownloadLocation
    {
      get { return fIsCustomDownloadLocation; }
      set
      {
        if (value != fIsCustomDownloadLocation)
        {
          fIsCustomDownloadLocation = value;
          NotifyOfPropertyChange(() => IsCustomDownloadLocation);
        }
      }
    }

    public OptionViewModel<WBibliographicFormatEnum> BibliographicFormat
    {
      get { return fBibliographicFormat; }
      set
      {
        fBibliographicFormat = value;
        NotifyOfPropertyChange(() => BibliographicFormat);
      }
    }

    /// <summary>
    /// This and the auto-properties below raise no change notifications. Their values are copied
    /// from fPrefs in Load and back in Save.
    /// </summary>
    public bool BookmarkSync { get; set; }

    #region PreferencesSupport

    public bool ShowCaret { get; set; }

    public bool IncludeBibliographicInfo { get; set; }

    public bool DownloadNotifications { get; set; }

    public bool LogEvents { get; set; }

    public bool SoftwareRendering { get; set; }

    public bool PreferVbkLinkFormat { get; set; }

    public bool ShowSearchSuggestions { get; set; }

    /// <summary>
    /// Built on first read from the current fContentLocation, so reading it before Load marks the
    /// option matching that field's default value.
    /// </summary>
    public ReadOnlyCollection<OptionViewModel<ContentLocation>> DownloadLocations
    {
      get
      {
        if (fDownloadLocations == null)
        {
          CreateDownloadLocations();
        }
        return fDownloadLocations;
      }
    }

    public ReadOnlyCollection<OptionViewModel<WBibliographicFormatEnum>> BibliographicFormats
    {
      get
      {
        if (fBibliographicFormats == null)
        {
          CreateBibliographicFormats();
        }
        return fBibliographicFormats;
      }
    }

    private void CreateDownloadLocations()
    {
      var contentLocations = new List<OptionViewModel<ContentLocation>>
                                 {
                                    new OptionViewModel<ContentLocation>(Shell.Properties.Resources.ContentLocationSharedBooks, ContentLocation.SharedBooks),
                                    new OptionViewModel<ContentLocation>(Shell.Properties.Resources.ContentLocationMyBooks, ContentLocation.MyBooks),
                                    new OptionViewModel<ContentLocation>(Shell.Properties.Resources.ContentLocationCustom, ContentLocation.Custom) 
                                 };

      // IsSelected is set before the handler is attached, so marking the initial option does not
      // run OnContentLocationChanged.
      foreach (OptionViewModel<ContentLocation> item in contentLocations)
      {
        if (item.GetValue() == fContentLocation)
          item.IsSelected = true;

        item.PropertyChanged += OnContentLocationChanged;
      }

      // Sort uses the option type's own ordering, so the display order can differ from the order
      // in which the options were listed.
      contentLocations.Sort();
      fDownloadLocations = new ReadOnlyCollection<OptionViewModel<ContentLocation>>(contentLocations);
    }

    private void CreateBibliographicFormats()
    {
      var formats = new List<OptionViewModel<WBibliographicFormatEnum>>()
                                {
                                  new OptionViewModel<WBibliographicFormatEnum>(Shell.Properties.Resources.BibligraphicFormatMLA, WBibliographicFormatEnum.MLA),
                                  new OptionViewModel<WBibliographicFormatEnum>(Shell.Properties.Resources.BibliographicFormatAPA, WBibliographicFormatEnum.APA)
                                };

      foreach (var item in formats)
      {
        // The null check covers the first build that Load triggers, when no format has been
        // assigned yet. In that case no item is marked here, and Load assigns the selection
        // itself.
        if (fBibliographicFormat != null && item.GetValue() == fBibliographicFormat.GetValue())
          item.IsSelected = true;
      }

      formats.Sort();
      fBibliographicFormats = new ReadOnlyCollection<OptionViewModel<WBibliographicFormatEnum>>(formats);
    }

    private void OnContentLocationChanged(object sender, PropertyChangedEventArgs args)
    {
      var item = sender as OptionViewModel<ContentLocation>;
      // Each option raises PropertyChanged for any of its properties. This filter keeps only a
      // newly selected option that differs from the current location, so deselection events and
      // reselecting the current location do nothing.
      if (item == null || !item.IsSelected || item.GetValue() == fContentLocation)
        return;

      fContentLocation = item.GetValue();

      switch (fContentLocation)
      {
        case ContentLocation.SharedBooks:
          IsCustomDownloadLocation = false;
          DownloadLocation = WOFileRef.SharedBooksFolder;
          break;

        case ContentLocation.MyBooks:
          IsCustomDownloadLocation = false;
          DownloadLocation = WOFileRef.UserBooksFolder;
          break;

        // Custom keeps the previous path and opens the chooser; if the chooser is cancelled,
        // DownloadLocation stays unchanged.
        case ContentLocation.Custom:
          IsCustomDownloadLocation = true;
          ChangeDownloadLocation();
          break;
      }
    }

    public void ChangeDownloadLocation()
    {
      // The chooser is queued on the dispatcher, so it opens after the current property-change
      // handling has finished.
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        var dlg = new FolderChooser();

        // Default to the current directory
        string location = dlg.ShowDialog(DownloadLocation);

        // A null result means the chooser was cancelled, so the previous location is kept.
        if (location != null)
        {
          DownloadLocation = location;
        }
      }));
    }

    #endregion

    public override void Load()
    {
      base.Load();
      BookmarkSync = fPrefs.BookmarkSync;

      // load up the preferences
      ShowCaret = fPrefs.ShowCaret;
      IncludeBibliographicInfo = fPrefs.IncludeBibliographicInfo;
      DownloadNotifications = fPrefs.DownloadNotifications;
      LogEvents = fPrefs.Logging;

      PreferVbkLinkFormat = fPrefs.PreferVbkLinkFormat;
      ShowSearchSuggestions = fPrefs.ShowSearchSuggestions;

      WBibliographicFormatEnum bibliographic = fPrefs.BibliographicFormatPref;
      // The last item whose value matches the saved format becomes the selection.
      foreach (var item in BibliographicFormats)
      {
        if (item.GetValue() == bibliographic)
          BibliographicFormat = item;
      }

      // The saved path is classified by exact, case-sensitive string comparison, so any path other
      // than the two known folders is treated as Custom. For example, a saved path that differs
      // from SharedBooksFolder only in letter case is classified as Custom.
      if (fPrefs.DefaultContentFolderPath.Equals(WOFileRef.SharedBooksFolder))
      {
        fContentLocation = ContentLocation.SharedBooks;
        IsCustomDownloadLocation = false;
      }
      else if (fPrefs.DefaultContentFolderPath.Equals(WOFileRef.UserBooksFolder))
      {
        fContentLocation = ContentLocation.MyBooks;
        IsCustomDownloadLocation = false;
      }
      else
      {
        fContentLocation = ContentLocation.Custom;
        IsCustomDownloadLocation = true;
      }

      // Assign the path after assigning the current content location so
      // we don't fire off a call to "ChangeDownloadLocation".
      fContentLocationPath = WOFileRef.DefaultLibraryFolder;
    }

    public override void Save()
    {
      base.Save();

      // save the preference
      fPrefs.BookmarkSync = BookmarkSync;
      fPrefs.ShowCaret = ShowCaret;
      fPrefs.IncludeBibliographicInfo = IncludeBibliographicInfo;
      fPrefs.DownloadNotifications = DownloadNotifications;
      fPrefs.Logging = LogEvents;

      fPrefs.PreferVbkLinkFormat = PreferVbkLinkFormat;
      fPrefs.ShowSearchSuggestions = ShowSearchSuggestions;

      fPrefs.BibliographicFormatPref = BibliographicFormat.GetValue();

      // The previous path is kept so its search path can be dropped below if it is being replaced.
      string originalContentPath = fPrefs.DefaultContentFolderPath;
      fPrefs.DefaultContentFolderPath = fContentLocationPath;

      // Only a custom folder is added as an asset search path; the shared and user book folders
      // are not.
      if (fContentLocation == ContentLocation.Custom)
      {
        fAssetManager.AddSearchPath(fContentLocationPath);
      }

      // The old path loses its search path only if it changed and was neither of the two known
      // folders. For example, moving from a custom folder to SharedBooks removes the custom one.
      if (!originalContentPath.Equals(fPrefs.DefaultContentFolderPath) && !originalContentPath.Equals(WOFileRef.SharedBooksFolder) && !originalContentPath.Equals(WOFileRef.UserBooksFolder))
      {
        fAssetManager.RemoveSearchPath(originalContentPath);
      }

      string writablePath = fPrefs.WritableContentFolderPath;
      // If the stored path is not the writable content folder and the choice is not SharedBooks,
      // the preference is reset to the writable path, the new path's search entry is removed, and
      // a warning is queued.
      if (!fPrefs.DefaultContentFolderPath.Equals(writablePath) && fContentLocation != ContentLocation.SharedBooks)
      {
        fPrefs.DefaultContentFolderPath = writablePath;
        fAssetManager.RemoveSearchPath(fContentLocationPath);

        var message = IoC.Get<MessageViewModel>();
        message.DisplayName = Shell.Properties.Resources.ContentPathErrorTitle;
        message.CancelText = string.Empty;
        message.Instruction = Shell.Properties.Resources.ContentPathErrorLine1;
        // The second line of the warning depends on whether a custom folder or My Books was
        // rejected.
        message.Description = fContentLocation == ContentLocation.Custom
          ? Shell.Properties.Resources.ContentPathCustomErrorLine2
          : Shell.Properties.Resources.ContentPathErrorLine2;

        // The message is built now and passed to the dispatcher as an argument, so the dialog
        // opens after Save returns.
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<MessageViewModel>((MessageViewModel param) =>
        {
          IoC.Get<IWindowManager>().ShowDialog(param);
        }), message);
      }

      // The process render mode is changed and the preference is saved only when the setting
      // differs from the mode already in effect, which avoids redundant process-wide changes.
      if (SoftwareRendering != fCurrentSoftwareRendering)
      {
        fCurrentSoftwareRendering = SoftwareRendering;
        fPrefs.SoftwareRendering = SoftwareRendering;
        RenderOptions.ProcessRenderMode = SoftwareRendering ? RenderMode.SoftwareOnly : RenderMode.Default;
      }
    }
  }
}
