using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// LocalizeStringMonitor - answers the engine's requests for texts from the program's resources (no answer for a
	///  name the resources do not have: the engine then keeps its own text).
	/// </summary>
	public class LocalizeStringMonitor : IMonitor
	{
		private readonly WLocalizeStringRequest fRequest;
		private readonly IResources fRes;

		public LocalizeStringMonitor(WLocalizeStringRequest request, IResources res)
		{
			fRequest = request;
			fRes = res;
			fRequest.LocalizeString += OnLocalizeString;
		}

		private void OnLocalizeString(object sender, LocalizeStringEventArgs e)
		{
			e.LocalizedString = fRes.GetString(e.Name);
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fRequest.LocalizeString -= OnLocalizeString;
		}
		#endregion
	}
}
