/*
 * Turns two "limit exceeded" flags into a user-facing description and a DRMInEffect flag. Each of
 * the four boolean setters ignores unchanged values, raises its own change notification and then
 * calls UpdateState. UpdateState recomputes Description and DRMInEffect from the two exceeded
 * flags alone. CopyEnabled and PrintEnabled start true and are stored and notified, but they do
 * not take part in that calculation.
 */
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
	public class DRMNotifyViewModel : PropertyChangedBase
    {
		private bool fCopyDRMExceeded;
		private bool fCopyEnabled;
		private bool fPrintDRMExceeded;
		private bool fPrintEnabled;
		private string fDescription;
		private bool fDRMInEffect;

		/// <summary>
		/// UpdateState runs here so Description is filled before any binding reads it. With both
		/// exceeded flags false, the result is "No DRM in Effect" and DRMInEffect stays false.
		/// </summary>
		public DRMNotifyViewModel()
		{
			fCopyEnabled = true;
			fPrintEnabled = true;
			UpdateState();
		}

		public bool CopyDRMExceeded
		{
			get
			{
				return fCopyDRMExceeded;
			}
			set
			{
				if(value == fCopyDRMExceeded)
				{
					return;
				}
				fCopyDRMExceeded = value;
				NotifyOfPropertyChange(() => CopyDRMExceeded);
				UpdateState();
			}
		}

		public bool CopyEnabled
		{
			get
			{
				return fCopyEnabled;
			}
			set
			{
				if(value == fCopyEnabled)
				{
					return;
				}
				fCopyEnabled = value;
				NotifyOfPropertyChange(() => CopyEnabled);
				UpdateState();
			}
		}

		public bool PrintDRMExceeded
		{
			get
			{
				return fPrintDRMExceeded;
			}
			set
			{
				if(value == fPrintDRMExceeded)
				{
					return;
				}
				fPrintDRMExceeded = value;
				NotifyOfPropertyChange(() => PrintDRMExceeded);
				UpdateState();
			}
		}

		public bool PrintEnabled
		{
			get
			{
				return fPrintEnabled;
			}
			set
			{
				if(value == fPrintEnabled)
				{
					return;
				}
				fPrintEnabled = value;
				NotifyOfPropertyChange(() => PrintEnabled);
				UpdateState();
			}
		}

		public string Description
		{
			get
			{
				return fDescription;
			}
			set
			{
				// A null value is dropped, so Description keeps its previous text. Equal text is
				// dropped too, so no redundant notification is raised.
				if(value == null || value.Equals(fDescription))
				{
					return;
				}
				fDescription = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public bool DRMInEffect
		{
			get
			{
				return fDRMInEffect;
			}
			// The setter is private, so UpdateState is the only writer and the flag always matches
			// the two exceeded flags.
			private set
			{
				if(fDRMInEffect == value)
				{
					return;
				}
				fDRMInEffect = value;
				NotifyOfPropertyChange(() => DRMInEffect);
			}
		}

		/// <summary>
		/// The combined case is tested first; otherwise the copy-only branch would catch it.
		/// Example: CopyDRMExceeded true and PrintDRMExceeded false gives DRMCopyLimitText and
		/// DRMInEffect true.
		/// </summary>
		private void UpdateState()
		{
			if(CopyDRMExceeded && PrintDRMExceeded)
			{
				Description = Resources.DRMCopyAndPrintLimitText;
				DRMInEffect = true;
			}
			else if(CopyDRMExceeded)
			{
				Description = Resources.DRMCopyLimitText;
				DRMInEffect = true;
			}
			else if(PrintDRMExceeded)
			{
				Description = Resources.DRMPrintLimitText;
				DRMInEffect = true;
			}
			else
			{
				Description = "No DRM in Effect";
				DRMInEffect = false;
			}
		}
	}
}
