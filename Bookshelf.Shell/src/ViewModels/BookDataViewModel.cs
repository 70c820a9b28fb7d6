/*
 * Serves as a bindable base for book entries: the virtual Title, ISBN, Icon and Status return
 * empty or null defaults until a subclass overrides them. SearchTerms is created lazily. Assigning
 * SearchTerms always calls ApplySearchTerms, so subclasses can react to search changes.
 */
namespace Bookshelf.Shell.ViewModels {
    using System.Windows.Media;
    using Bookshelf.Base;

    using Caliburn.Micro;
    public class BookDataViewModel : PropertyChangedBase {
        protected WSearchTerms fSearchTerms;

        public virtual string Title {
            get { return string.Empty; }
        }

        public virtual string ISBN {
            get { return string.Empty; }
        }

        public virtual ImageSource Icon {
            get { return null; }
        }

        public virtual string Status {
            get { return string.Empty; }
        }

        public WSearchTerms SearchTerms {
            // On first read a fresh empty WSearchTerms is created, so the getter never returns
            // null.
            get { return fSearchTerms ?? (fSearchTerms = new WSearchTerms()); }
            set {
                if (fSearchTerms != value) {
                    fSearchTerms = value;
                    NotifyOfPropertyChange(() => SearchTerms);
                }
                // This runs even when the same instance is assigned again, which re-applies terms
                // that were changed in place.
                ApplySearchTerms();
            }
        }

        public override string ToString() {
            // An empty Title falls back to the type name from the base ToString.
            return string.IsNullOrEmpty(Title) ? base.ToString() : Title;
        }

        protected virtual void ApplySearchTerms() {
        }

        public virtual void FreeResources() {
        }
    }
}
