
/*
 * Resolves a named image from an ImageResource object by finding a public instance property with
 * that name and invoking its getter on demand. The constructor fixes both the resource and the
 * getter. ProvideValue then returns null for a blank key, throws when no single readable property
 * matched, and otherwise returns the property's value.
 */
using System;
using System.Reflection;

namespace Bookshelf.Shell
{
	public class ImageLocator
	{
		private readonly ImageResource fResource;
		private readonly MethodInfo fGetter;
		private readonly string fKey;

		public ImageLocator(string key)
		{
			fKey = key;
			if (string.IsNullOrWhiteSpace(fKey) == true)
			{
				return;
			}

			fResource = GetImageResource(typeof(ImageLocator));

			Type resourceType = typeof(ImageResource);
			try
			{
				PropertyInfo getter = resourceType.GetProperty(fKey, BindingFlags.Public |
																	 BindingFlags.Instance |
																	 BindingFlags.GetProperty);
				if (getter != null)
				{
					fGetter = getter.GetGetMethod();
				}
			}
			catch (AmbiguousMatchException)
			{
				fGetter = null;
			}
		}

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (string.IsNullOrWhiteSpace(fKey) == true)
			{
				return null;
			}

			if (fGetter == null)
			{
				throw new InvalidOperationException("Unable to provide value for '" + fKey + "'");
			}

			object[] nullParams = new object[0];
			return fGetter.Invoke(fResource, nullParams);
		}

		private static readonly ImageResource DesignInstance = new ImageResource();
		/// <summary>
		/// Replaceable hook that is read in the constructor, so assigning a new function affects
		/// only locators created afterwards.
		/// </summary>
		public static Func<Type, ImageResource> GetImageResource = (Type type) =>
		{
			return DesignInstance;
		};
	}
}
