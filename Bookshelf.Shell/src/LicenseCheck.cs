using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell
{
	/// <summary>
	/// One check of the licence: LicenseService takes the state of the installed licence and of this computer's
	/// registration anew; the check passes only with a licence registered to this computer (or a demo licence).
	/// Message tells the user what is missing.
	/// </summary>
	public class LicenseCheck
	{
		private readonly ILogEx fLog;
		private readonly IBrand fBrand;
		private readonly LicenseService fLicenseService;
		private readonly IResources fRes;

		public LicenseCheck(ILogEx log, IBrand brand, LicenseService licenseService, WViewerPrefs prefs, IResources res)
		{
			fLog = log;
			fBrand = brand;
			fLicenseService = licenseService;
			fRes = res;
			Message = string.Empty;
		}

		public string Message { get; private set; }

		public bool Check()
		{
			fLicenseService.Reset();
			if (!fLicenseService.LicenseExists)
			{
				Message = string.Format(fRes.GetString("LicenseNotInstalled"), fBrand.BrandName);
			}
			else if (!fLicenseService.Licensed)
			{
				Message = string.Format(fRes.GetString("LicenseNotRegistered"), fBrand.BrandName);
			}
			else
			{
				Message = string.Empty;
				return true;
			}
			fLog.Light("Licence check: {0}", Message);
			return false;
		}
	}
}
