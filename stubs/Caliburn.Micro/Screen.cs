// Stand-in for Caliburn.Micro 1.x: the members this product calls.
using System;

namespace Caliburn.Micro
{
    public class ViewAttachedEventArgs : EventArgs
    {
        public object View;
        public object Context;
    }

    public class DeactivationEventArgs : EventArgs
    {
        public bool WasClosed;
    }

    /// <summary>A view model with a display name, an activation lifecycle and the view the window manager attached.</summary>
    public class Screen : PropertyChangedBase
    {
        private string fDisplayName;
        internal System.Action<bool?> fCloseView;

        public Screen()
        {
            fDisplayName = GetType().FullName;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;
        public event EventHandler<DeactivationEventArgs> AttemptingDeactivation;

        public virtual string DisplayName
        {
            get { return fDisplayName; }
            set
            {
                fDisplayName = value;
                NotifyOfPropertyChange("DisplayName");
            }
        }

        public bool IsActive { get; private set; }
        public bool IsInitialized { get; private set; }
        public object View { get; private set; }

        public void AttachView(object view, object context)
        {
            View = view;
            EventHandler<ViewAttachedEventArgs> handler = ViewAttached;
            if (handler != null)
                handler(this, new ViewAttachedEventArgs { View = view, Context = context });
        }

        public void Activate()
        {
            if (IsActive)
                return;
            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }
            IsActive = true;
            NotifyOfPropertyChange("IsActive");
            OnActivate();
        }

        public void Deactivate(bool close)
        {
            if (!IsActive && !close)
                return;
            EventHandler<DeactivationEventArgs> handler = AttemptingDeactivation;
            if (handler != null)
                handler(this, new DeactivationEventArgs { WasClosed = close });
            IsActive = false;
            NotifyOfPropertyChange("IsActive");
            OnDeactivate(close);
            if (close)
            {
                View = null;
                fCloseView = null;
            }
        }

        internal void ViewLoaded(object view)
        {
            OnViewLoaded(view);
        }

        /// <summary>Closes the view; a screen that no window shows is only deactivated.</summary>
        public virtual void TryClose()
        {
            TryClose(null);
        }

        public virtual void TryClose(bool? dialogResult)
        {
            if (fCloseView != null)
                fCloseView(dialogResult);
            else
                Deactivate(true);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        protected virtual void OnViewLoaded(object view)
        {
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }
    }
}
