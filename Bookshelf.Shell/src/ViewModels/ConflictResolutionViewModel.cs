using System;
using System.Linq;
using System.Windows.Controls;

using Caliburn.Micro;
using Bookshelf.Base;
using Res = Bookshelf.Shell.Properties.Resources;

namespace Bookshelf.Shell.ViewModels
{
    public class ConflictResolutionViewModel : Screen
    {
        #region Fields

        private WNoteSharingConflicts fConflicts;

        private string fLocalOptionText;
        private string fServerOptionText;
        private string fActionText;

        private bool fHasMoreConflicts;
        private bool fHasPreviousConflicts;

        WAnnotation fLocalHighlight;
        WAnnotation fServerHighlight;

        bool fLocalSelected;
        bool fServerSelected;
        bool fApplyToRemainingChecked;
        string fApplyToRemainingText;

        #endregion

        #region Public methods

        public void Init(WNoteSharingConflicts inConflicts)
        {
            if (fConflicts != null)
            {
                // already initialized
                return;
            }

            DisplayName = Res.NoteSyncingConflictTitle;
            fConflicts = inConflicts;
            RefreshState();
        }

        #endregion

        #region Properties

        public string ConflictLabel
        {
            get 
            {
                if (fConflicts.Count <=1)
                {
                    return Res.ConflictResolutionLabel1B;
                }
                else
                {
                    return string.Format(Res.ConflictResolutionLabel1A, fConflicts.Count);
                }
            }
        }

        public string LocalOptionText
        {
            get
            {
                return fLocalOptionText;
            }
            private set
            {
                fLocalOptionText = value;
                NotifyOfPropertyChange(() => LocalOptionText);
            }
        }

        public string ServerOptionText
        {
            get
            {
                return fServerOptionText;
            }
            private set
            {
                fServerOptionText = value;
                NotifyOfPropertyChange(() => ServerOptionText);
            }
        }

        public string ActionText
        {
            get
            {
                return fActionText;
            }
            private set
            {
                if (string.IsNullOrEmpty(value) || value.Equals(fActionText))
                {
                    return;
                }

                fActionText = value;
                NotifyOfPropertyChange(() => ActionText);
            }
        }

        public bool HasMoreConflicts
        {
            get
            {
                return fHasMoreConflicts;
            }
            private set
            {
                fHasMoreConflicts = value;
                NotifyOfPropertyChange(() => HasMoreConflicts);
            }
        }

        public bool HasPreviousConflicts
        {
            get
            {
                return fHasPreviousConflicts;
            }
            private set
            {
                fHasPreviousConflicts = value;
                NotifyOfPropertyChange(() => HasPreviousConflicts);
            }
        }

        public WAnnotation LocalHighlight 
        {
            get
            {
                return fLocalHighlight;
            }
            private set
            {
                fLocalHighlight = value;
                NotifyOfPropertyChange(() => LocalHighlight);
            }
        }
        public WAnnotation ServerHighlight 
        {
            get
            {
                return fServerHighlight;
            }
            private set
            {
                fServerHighlight = value;
                NotifyOfPropertyChange(() => ServerHighlight);
            }
        }

        public bool LocalSelected
        {
            get
            {
                return fLocalSelected;
            }
            set
            {
                if (fLocalSelected != value)
                {
                    fLocalSelected = value;
                    NotifyOfPropertyChange(() => LocalSelected);
                }
                
            }
        }

        public bool ServerSelected
        {
            get
            {
                return fServerSelected;
            }
            set
            {
                if (fServerSelected != value)
                {
                    fServerSelected = value;
                    NotifyOfPropertyChange(() => ServerSelected);
                }
            }
        }

        public bool ApplyToRemainingChecked
        {
            get
            {
                return fApplyToRemainingChecked;
            }
            set
            {
                if (fApplyToRemainingChecked != value)
                {
                    fApplyToRemainingChecked = value;
                    NotifyOfPropertyChange(() => ApplyToRemainingChecked);
                    if (fApplyToRemainingChecked || fConflicts.Remaining <= 1)
                    {
                        ActionText = Res.Done;
                    }
                    else
                    {
                        ActionText = Res.Continue;
                    }
                }
            }
        }
        public string ApplyToRemainingText
        {
            get
            {
                return fApplyToRemainingText;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value.Equals(fApplyToRemainingText))
                {
                    return;
                }

                fApplyToRemainingText = value;
                NotifyOfPropertyChange(() => ApplyToRemainingText);
            }
        }

        #endregion

        #region Private methods

        private void ProcessOneConflict()
        {
            if (ApplyToRemainingChecked)
            {
                while (true)
                {
                    if (LocalSelected)
                    {
                        fConflicts.SetWinnerLocal();
                    }
                    else
                    {
                        fConflicts.SetWinnerServer();
                    }
                    
                    if(!fConflicts.Next()){
                        break;
                    }
                }
            }
            else
            {
                if (LocalSelected)
                {
                    fConflicts.SetWinnerLocal();
                }
                else
                {
                    fConflicts.SetWinnerServer();
                }
            }
        }

        void RefreshState()
        {
            // set local 
            LocalHighlight = fConflicts.LocalHighlight();

            // set server 
            ServerHighlight = fConflicts.ServerHighlight();

            // set labels
            if (fLocalHighlight.LastModified > fServerHighlight.LastModified)
            {
                LocalOptionText = Res.ConflictResolutionThisCompA;
                ServerOptionText = string.Format(Res.ConflictResolutionOtherCompB, fServerHighlight.MachineName);
            }
            else
            {
                LocalOptionText = Res.ConflictResolutionThisCompB;
                ServerOptionText = string.Format(Res.ConflictResolutionOtherCompA, fServerHighlight.MachineName);
            }

            // action
            if (fConflicts.Remaining <= 1)
            {
                ActionText = Res.Done;
                HasMoreConflicts = false;
            }
            else
            {
                ActionText = Res.Continue;
                int othersRemaining = fConflicts.Remaining - 1;
                if (othersRemaining == 1)
                {
                    ApplyToRemainingText = Res.ConflictResolutionRemainingB;
                }
                else
                {
                    ApplyToRemainingText = string.Format(Res.ConflictResolutionRemainingA, othersRemaining);
                }
                HasMoreConflicts = true;
            }

            HasPreviousConflicts = fConflicts.Remaining < (fConflicts.Count - 1);
        }

        #endregion

        public void ProcessConflict()
        {
            ProcessOneConflict();
            if (fConflicts.Next())
            {
                RefreshState();
            }
            else
            {
                // dismiss the view
                try
                {
                    TryClose();
                }
                catch (NotSupportedException)
                {
                }
            }
        }

        public void Previous()
        {
            if (fConflicts.Previous())
            {
                RefreshState();
            }
        }
    }
}
