/*
 * Hosts the sign-in screen shown to an unlicensed user and puts it back in place on sign-out and
 * on finished registration, both delivered through the event aggregator. The sign-in view model
 * comes from the IoC container with its cancel button hidden.
 */
using System;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class UnlicensedViewModel: PropertyChangedBase, IHandle<RegistrationEvent>, IHandle<SignOutCompleteEvent>
    {
        readonly IEventAggregator fEventAggregator;
        readonly SignInViewModel fSignInViewModel;

        public UnlicensedViewModel(IEventAggregator eventAggregator)
        {
            fEventAggregator = eventAggregator;
            fSignInViewModel = IoC.Get<SignInViewModel>();
            fSignInViewModel.ShowCancel = false;
            fActiveViewModel = fSignInViewModel;
            // From here on, both Handle methods receive their events.
            fEventAggregator.Subscribe(this);
        }

        PropertyChangedBase fActiveViewModel;
        public PropertyChangedBase ActiveViewModel
        {
            get { return fActiveViewModel; }
            private set
            {
                if (ReferenceEquals(fActiveViewModel, value))
                {
                    return;
                }
                fActiveViewModel = value;
                NotifyOfPropertyChange(() => ActiveViewModel);
            }
        }

        public void Handle(SignOutCompleteEvent message)
        {
            if (fSignInViewModel == null) return;
            // The sign-in form is reset before it is shown again after sign-out.
            fSignInViewModel.Reset();
            ActiveViewModel = fSignInViewModel;
        }

        public void Handle(RegistrationEvent message)
        {
            if (message.IsDone)
            {
                ActiveViewModel = fSignInViewModel;
            }
            else
            {
                // Unfinished registration becomes a request to show the registration view; this
                // model's active view stays as it is.
                fEventAggregator.Publish(new ShowViewEvent(ViewKind.Registration));
            }
        }
    }
}
