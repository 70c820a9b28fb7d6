using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Properties;

namespace Bookshelf.Shell
{
	/// <summary>
	/// The program's resources: texts from Properties/Resources.resx in the chosen culture, the services' error texts
	/// ("ServiceError" + code) and embedded images. The brand's art is not part of this build: an image without its
	/// own resource is the blank placeholder.
	/// </summary>
	public class ShellResources : IResources
	{
		private const string cImagePrefix = "Bookshelf.Shell.Images.";
		private const string cPlaceholderImage = "Blank.png";

		private readonly ILogEx fLog;
		private readonly Assembly fAssembly;
		private CultureInfo fCulture;

		public ShellResources(ILogEx log)
		{
			fLog = log;
			fAssembly = typeof(ShellResources).Assembly;
		}

		public void SetCulture(CultureInfo ci)
		{
			fCulture = ci;
			Resources.Culture = ci;
		}

		/// <summary>The text named; null when there is none.</summary>
		public string GetString(string name)
		{
			try
			{
				return Resources.ResourceManager.GetString(name, fCulture);
			}
			catch (MissingManifestResourceException e)
			{
				if (fLog != null)
				{
					fLog.Error(e);
				}
				return null;
			}
		}

		/// <summary>Our text for the services' error code, or the services' own text when we have none.</summary>
		public string GetServiceError(string code, string fallback)
		{
			string text = GetString("ServiceError" + code);
			return string.IsNullOrEmpty(text) ? fallback : text;
		}

		public byte[] GetImageData(string name)
		{
			using (Stream stream = GetResourceStream(cImagePrefix + Path.GetFileName(name ?? string.Empty)) ?? GetResourceStream(cImagePrefix + cPlaceholderImage))
			using (var data = new MemoryStream())
			{
				stream.CopyTo(data);
				return data.ToArray();
			}
		}

		/// <summary>The embedded resource of that name, or null.</summary>
		public Stream GetResourceStream(string name)
		{
			return fAssembly.GetManifestResourceStream(name);
		}
	}
}
