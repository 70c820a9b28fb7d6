/*
 * Dialog screen for picking a color. The caller fills ColorList and sets CurrentColor, which also
 * preselects that color. It reads SelectedColor after OKClose closes with a true result, or Cancel
 * with a false one; a NotSupportedException from TryClose is swallowed. When the view attaches,
 * DisplayName is set, and AutomationTitle formats that name through the DialogTitle resource.
 */
using System;
using System.Collections.Generic;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    public class ColorSelectionViewModel:  Screen
    {
        private readonly ILogEx fLog;
        private ICollection<WColor> fColorList;
        private WColor fCurrentColor;
        private WColor fSelectedColor;
        private IEventAggregator fEventAggregator;
        private readonly IResources fRes;

        public ColorSelectionViewModel(ILogEx inLog, IResources inResources, IEventAggregator inEventAggregator)
        {
            fLog = inLog;          
            
            fEventAggregator = inEventAggregator;
            fSelectedColor = null;
            fRes = inResources;

            ViewAttached += OnViewAttached;

            fEventAggregator.Subscribe(this);
        }

        public string AutomationTitle
        {
            get
            {
                // Empty until a display name exists, e.g. before OnViewAttached has run.
                return !string.IsNullOrEmpty(DisplayName) ? string.Format(fRes.GetString("DialogTitle"), DisplayName) : string.Empty;
            }
        }

        public WColor SelectedColor
        { 
            get { return fSelectedColor; }
            set
            {
                fSelectedColor = value;
            }
        }

        public ICollection<WColor> ColorList
        {
            get { return fColorList; }
            set { fColorList = value; }
        }

        /// <summary>
        /// True when the selected color is not in the list, as decided by ColorList.Contains, so
        /// equality depends on the collection and on WColor.
        /// </summary>
        public bool SelectedIsCustom { get { return !ColorList.Contains(SelectedColor); } }

        public WColor CurrentColor
        {
            get { return fCurrentColor; }
            set
            {
                fCurrentColor = value;
                // Keeps the selection in step, so the dialog opens with the current color chosen.
                SelectedColor = value;
            }
        }

        #region OKClose Command

        public void OKClose()
        {
            try
            {
                TryClose(true);
            }
            catch (NotSupportedException)
            { }
         }
        #endregion

        #region Cancel Command
        public void Cancel()
        {
            try
            {
                TryClose(false);
            }
            catch (NotSupportedException)
            { }
        }
        #endregion


        private void OnViewAttached(object sender, ViewAttachedEventArgs args)
        {
            DisplayName = "Color Selection";
        }
    }
}
