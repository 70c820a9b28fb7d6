using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Bookshelf.Shell
{
	/// <summary>MIME types by file extension: the common ones known here, others as Windows registers them.</summary>
	public static class MimeTypeParser
	{
		private const string cUnknown = "application/octet-stream";

		private static readonly Dictionary<string, string> fTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".bmp", "image/bmp" }, { ".gif", "image/gif" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
			{ ".png", "image/png" }, { ".tif", "image/tiff" }, { ".tiff", "image/tiff" }, { ".svg", "image/svg+xml" },
			{ ".aac", "audio/aac" }, { ".m4a", "audio/mp4" }, { ".mp3", "audio/mpeg" }, { ".ogg", "audio/ogg" },
			{ ".wav", "audio/wav" }, { ".wma", "audio/x-ms-wma" },
			{ ".avi", "video/x-msvideo" }, { ".flv", "video/x-flv" }, { ".m4v", "video/mp4" }, { ".mov", "video/quicktime" },
			{ ".mp4", "video/mp4" }, { ".mpeg", "video/mpeg" }, { ".mpg", "video/mpeg" }, { ".webm", "video/webm" },
			{ ".wmv", "video/x-ms-wmv" },
			{ ".epub", "application/epub+zip" }, { ".pdf", "application/pdf" }, { ".rtf", "application/rtf" },
			{ ".zip", "application/zip" }, { ".xml", "application/xml" }, { ".xhtml", "application/xhtml+xml" },
			{ ".htm", "text/html" }, { ".html", "text/html" }, { ".css", "text/css" }, { ".txt", "text/plain" },
			{ ".js", "application/javascript" }
		};

		/// <summary>The MIME type of the extension (with its dot); application/octet-stream when unknown.</summary>
		public static string Get(string extension)
		{
			string type;
			if (string.IsNullOrEmpty(extension))
			{
				return cUnknown;
			}
			if (fTypes.TryGetValue(extension, out type))
			{
				return type;
			}
			try
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
				{
					type = key == null ? null : key.GetValue("Content Type") as string;
				}
			}
			catch (Exception)
			{
				type = null;
			}
			return string.IsNullOrEmpty(type) ? cUnknown : type;
		}

		public static string GetMimeType(string path)
		{
			return Get(Path.GetExtension(path));
		}
	}
}
