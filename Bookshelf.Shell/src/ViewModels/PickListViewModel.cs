/*
 * Fetches pick-list groups from a web service, turns the XML reply into group view models with
 * radio or check box options, and posts the user's selections back as XML to the same address.
 * LoadPickList starts a request through fWebGet. OnLoadPickListEnd then hands the reply to
 * InitializePickList or records the error, and publishes a PickListStateEvent saying whether a
 * list was found. SubmitPickList builds a body from PickListGroups with CreatePostData and sends
 * it through fWebPost. OnSubmitPickListEnd and CancelPickList both publish a state event with
 * false. IsBusy is shared by loading and submitting, so a load cannot start while a submit is
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;

using Bookshelf.Core.Interfaces;

using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Tasks;

using Caliburn.Micro;

using Res = Bookshelf.Shell.Properties.Resources;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// Maintains the data shown in the PickListView.
    /// </summary>
    public class PickListViewModel : PropertyChangedBase
    {
        private readonly ILogEx           fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly NetworkMonitor   fNetMon;

        private readonly IResources       fRes;
        /// <summary>
        /// Each load or submit replaces these with a new call object, and the load handler reads
        /// its reply from fWebGet, so the field must still refer to the call that raised the event.
        /// </summary>
        private          HttpServiceCall  fWebGet;
        private          HttpServiceCall  fWebPost;

        private ReadOnlyCollection<PickListGroupViewModel> fPickListGroups;
        private bool                                       fIsBusy;
        private bool                                       fHasPickList;
        private string                                     fErrorMessage;

        /// <summary>
        /// PickListViewModel constructor.
        /// </summary>
        /// <param name="log">A reference to a log object.</param>
        /// <param name="eventAggregator">A reference to the global event aggregator</param>
        /// <param name="netMon">A reference to a network monitor object.</param>
        /// <param name="res">A reference to the global resource object.</param>
        public PickListViewModel(ILogEx log, IEventAggregator eventAggregator, NetworkMonitor netMon, IResources res)
        {
            fLog             = log;
            fEventAggregator = eventAggregator;
            fNetMon          = netMon;
            fRes             = res;
        }

        /// <summary>
        /// Notify listeners that the user has opted to cancel the job of
        /// choosing a pick list.
        /// </summary>
        public void CancelPickList()
        {
            // Only a running submit is cancelled. A pending load is not touched, and the false
            // state event is published whether or not anything was cancelled.
            if (fWebPost != null)
            {
                if (fWebPost.Busy)
                {
                    fWebPost.CancelAsyncTask();
                }
            }
            fEventAggregator.Publish(new PickListStateEvent(this, false));
        }

        /// <summary>
        /// The test for whether the "Done" button should be enabled.
        /// </summary>
        public bool CanSubmitPickList
        {
            // True before the first submit and again once that call is no longer busy.
            get { return fWebPost == null || !fWebPost.Busy; }
        }

        /// <summary>
        /// Send the data the user has specified in the UI to the web.
        /// </summary>
        public void SubmitPickList()
        {
            // A submit already in flight makes a second click a no-op rather than a second post.
            if (fWebPost != null)
            {
                if (fWebPost.Busy)
                {
                    return;
                }
            }
            // When offline, nothing changes: IsBusy stays false and no error message is set.
            if (!fNetMon.IsOnline(true))
            {
                return;
            }

            // Set before building the body and cleared only in OnSubmitPickListEnd.
            IsBusy = true;

            string data = CreatePostData();
            fLog.Verbose("Submit pick list with the following data:\n\n{0}", data);

            // A fresh call object for each submit; the end handler is attached before Exec so
            // completion cannot be missed.
            fWebPost = new HttpServiceCall(WebAddress.PickLists);
            fWebPost.AsyncTaskEnd += OnSubmitPickListEnd;

            this.fWebPost.HttpRequest.SetPostData(data);
            this.fWebPost.Exec();
        }

        #region Properties

        /// <summary>
        /// Indicates whether the view model is waiting on a response from the web.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return fIsBusy;
            }
            private set
            {
                // Notifies only on a real change, so repeated assignments of the same value raise
                // nothing.
                if (value != fIsBusy)
                {
                    fIsBusy = value;
                    NotifyOfPropertyChange(() => IsBusy);
                }
            }
        }

        /// <summary>
        /// Indicates whether the response from the web actually contained a pick list.
        /// </summary>
        public bool HasPickList
        {
            get
            {
                return fHasPickList;
            }
            private set
            {
                if (value != fHasPickList)
                {
                    fHasPickList = value;
                    NotifyOfPropertyChange(() => HasPickList);
                }
            }
        }

        /// <summary>
        /// Indicates whether the process of getting a pick list resulted in an error, either
        /// in accessing the web or while loading the response.
        /// </summary>
        public bool HasError
        {
            // Never sees null, because the ErrorMessage getter maps a null field to string.Empty.
            get { return !ErrorMessage.Equals(string.Empty); }
        }

        /// <summary>
        /// The error message to display in the UI if <see cref="HasError"/> is true.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return fErrorMessage ?? string.Empty;
            }
            private set
            {
                // Null is ignored and the same text does not re-notify. HasError is raised too
                // because it is derived from this value.
                if (value != null && !value.Equals(fErrorMessage))
                {
                    fErrorMessage = value;
                    NotifyOfPropertyChange(() => ErrorMessage);
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        /// <summary>
        /// The groups the user can choose from in the UI.
        /// </summary>
        public ReadOnlyCollection<PickListGroupViewModel> PickListGroups
        {
            get
            {
                // Lazily supplies an empty collection, so bindings and CreatePostData never get
                // null.
                if (fPickListGroups == null)
                {
                    var tmp = new List<PickListGroupViewModel>();
                    fPickListGroups = new ReadOnlyCollection<PickListGroupViewModel>(tmp);
                }
                return fPickListGroups;
            }
            private set
            {
                // Always notifies, even when the same instance is assigned again.
                fPickListGroups = value;
                NotifyOfPropertyChange(() => PickListGroups);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On cancel, neither an error nor a parse happens, but the state event is still published.
        /// HasPickList is then false, because LoadPickList reset it.
        /// </summary>
        private void OnLoadPickListEnd(object sender, AsyncTaskEndEventArgs e)
        {
            IsBusy = false;
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    ErrorMessage = e.Error.Message;
                }
                else
                {
                    InitializePickList(fWebGet.HttpRequest.ResponseString);
                }
            }
            fEventAggregator.Publish(new PickListStateEvent(this, HasPickList));
        }


        /// <summary>
        /// Errors are reported only for calls that were not cancelled; the state event always
        /// carries false.
        /// </summary>
        private void OnSubmitPickListEnd(object sender, AsyncTaskEndEventArgs e)
        {
            IsBusy = false;
            if (!e.Cancelled && e.Error != null)
            {
                ErrorMessage = e.Error.Message;
            }
            fEventAggregator.Publish(new PickListStateEvent(this, false));
        }

        private void InitializePickList(string inXml)
        {
            try
            {
                fLog.Light("Get pick list response:\n\n{0}", inXml);

                // An empty or null reply returns early with no error, so HasPickList stays false
                // and the groups stay empty.
                if (inXml == null || inXml.Equals(string.Empty))
                {
                    return;
                }

                var tmp = new List<PickListGroupViewModel>();
                var xmlDoc = new XmlDocument();
                // Without a resolver, LoadXml does not fetch external DTDs or entities named in
                // the reply.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inXml);
                var root = xmlDoc.DocumentElement;
                if (root != null)
                {
                    // Only the first error-code and error-text elements are read. If either is
                    // absent, indexing gives null and the dereference lands in the catch below,
                    // which sets the generic message.
                    if (root.Name.Equals("error-response"))
                    {
                        XmlNode errCodeNode = xmlDoc.GetElementsByTagName("error-code")[0];
                        XmlNode errText     = xmlDoc.GetElementsByTagName("error-text")[0];
                        fLog.Error("Unable to complete pick list retrieval. Server error message is [{0}: {1}", errCodeNode.InnerText, errText.InnerText);
                        ErrorMessage = fRes.GetServiceError(errCodeNode.InnerText, errText.InnerText);
                    }
                    else if (root.Name.Equals("pick-lists"))
                    {

                        // GetElementsByTagName matches pick-list elements at any depth, not only
                        // direct children of the root.
                        XmlNodeList pickLists = xmlDoc.GetElementsByTagName("pick-list");
                        for (int i = 0; i < pickLists.Count; i++)
                        {
                            XmlElement pickList = (XmlElement) pickLists[i];
                            string     groupId  = pickList.GetAttribute("id");

                            var grouping = new PickListGroupViewModel(pickList.GetAttribute("label"), groupId);

                            // Every child is cast to XmlElement, so a non-element child such as a
                            // comment throws InvalidCastException and ends in the catch.
                            XmlNodeList options = pickList.ChildNodes;
                            for (int j = 0; j < options.Count; j++)
                            {
                                XmlElement option     = (XmlElement) options[j];
                                string     id         = option.GetAttribute("id");
                                string     name       = option.GetAttribute("name");
                                string     defaultChk = option.GetAttribute("default");

                                // The option count picks the control type. A pick-list with three
                                // options yields three radio items; one with a single option
                                // yields one check box. Only a default attribute exactly equal to
                                // "yes" checks an item, and a missing attribute reads as an empty
                                // string, so the item is unchecked.
                                if (options.Count > 1)
                                {
                                    bool isChkd = false;
                                    if (defaultChk.Equals("yes"))
                                    {
                                        isChkd = true;
                                    }
                                    grouping.AddRadioOptionItem(name, id, isChkd);
                                }
                                else
                                {
                                    bool isChkd = false;
                                    if (defaultChk.Equals("yes"))
                                    {
                                        isChkd = true;
                                    }
                                    grouping.AddCheckBoxOptionItem(name, id, isChkd);
                                }
                            }
                            tmp.Add(grouping);
                        }
                    }
                }

                // A pick-lists root with no pick-list children, or any other root name, leaves tmp
                // empty. The view then keeps HasPickList false and shows no error.
                if (tmp.Count > 0)
                {
                    HasPickList      = true;
                    PickListGroups = new ReadOnlyCollection<PickListGroupViewModel>(tmp);
                }
            }
            catch (Exception ex)
            {
                // Any exception discards the groups parsed so far, since tmp is published only at
                // the end, and shows a fixed resource message instead of the exception text.
                fLog.Error(ex);
                ErrorMessage = Res.PickListException;
            }
        }

        /// <summary>
        /// Builds a pick-lists document with one pick-list per group, keyed by the group Id, and
        /// one asset per selected option holding its value. Groups with nothing selected are still
        /// sent as empty pick-list elements.
        /// </summary>
        private string CreatePostData()
        {
            var xmlDoc = new XmlDocument();

            var declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            var pickListsElement = xmlDoc.CreateElement("pick-lists");

            // DocumentElement is still null here, and InsertBefore with a null reference node
            // appends, so the declaration becomes the first child before the root is added.
            xmlDoc.InsertBefore(declaration, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(pickListsElement);

            foreach (var group in PickListGroups)
            {
                var pickListElement = xmlDoc.CreateElement("pick-list");
                pickListElement.SetAttribute("id", group.Id);

                foreach (var radioOpt in group.RadioOptions)
                {
                    if (radioOpt.IsSelected)
                    {
                        var assetElement = xmlDoc.CreateElement("asset");
                        assetElement.SetAttribute("id", radioOpt.GetValue());
                        pickListElement.AppendChild(assetElement);
                    }
                }
                    
                foreach (var chkOpt in group.CheckBoxOptions)
                {
                    if (chkOpt.IsSelected)
                    {
                        var assetElement = xmlDoc.CreateElement("asset");
                        assetElement.SetAttribute("id",chkOpt.GetValue());
                        pickListElement.AppendChild(assetElement);
                    }
                }
                pickListsElement.AppendChild(pickListElement);
            }

            // The XmlTextWriter writes UTF-8 with a byte order mark. StreamReader detects and
            // drops that mark, so the returned string begins at the XML declaration, and Trim
            // removes surrounding whitespace.
            var memStream = new MemoryStream();
            var xtw = new XmlTextWriter(memStream, Encoding.UTF8)
                      {
                          Formatting = Formatting.Indented
                      };
            xmlDoc.Save(xtw);
            memStream.Position = 0;
            var sr = new StreamReader(memStream);
            string strRet = sr.ReadToEnd();
            return strRet.Trim();
        }

        /// <summary>
        /// Initiate the call to the web for the pick list.
        /// </summary>
        public void LoadPickList()
        {
            // Ignored while any load or submit is running. The groups and HasPickList are reset
            // first so a previous list is not shown during the new request. ErrorMessage is not
            // reset.
            if (!IsBusy)
            {
                IsBusy = true;
                HasPickList = false;
                PickListGroups = new ReadOnlyCollection<PickListGroupViewModel>(new List<PickListGroupViewModel>());
                // The end handler is attached before Start so a fast completion still reaches it.
                fWebGet = new HttpServiceCall(WebAddress.PickLists);
                fWebGet.AsyncTaskEnd += OnLoadPickListEnd;
                fWebGet.Start();
            }
        }

        #endregion
    }
}
