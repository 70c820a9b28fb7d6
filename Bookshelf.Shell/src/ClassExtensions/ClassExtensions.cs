using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;

namespace Bookshelf.Shell.ClassExtensions
{
	public static class ObjectExtensions
	{
		/// <summary>The nearest element of type T that holds the object (itself included), or null.</summary>
		public static T FindAncestor<T>(this object source) where T : DependencyObject
		{
			var current = source as DependencyObject;
			while (current != null && !(current is T))
			{
				current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
			}
			return (T)current;
		}
	}

	public static class ObservableCollectionExtensions
	{
		/// <summary>Puts the items in ascending order of the key, moving them in place (bindings see moves).</summary>
		public static void Sort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector)
		{
			Arrange(collection, collection.OrderBy(keySelector).ToList());
		}

		/// <summary>Puts the items in descending order of the key, moving them in place.</summary>
		public static void ReverseSort<T, TKey>(this ObservableCollection<T> collection, Func<T, TKey> keySelector)
		{
			Arrange(collection, collection.OrderByDescending(keySelector).ToList());
		}

		private static void Arrange<T>(ObservableCollection<T> collection, List<T> ordered)
		{
			for (int i = 0; i < ordered.Count; i++)
			{
				int from = collection.IndexOf(ordered[i], i);
				if (from != i)
				{
					collection.Move(from, i);
				}
			}
		}

		private static int IndexOf<T>(this ObservableCollection<T> collection, T item, int start)
		{
			for (int i = start; i < collection.Count; i++)
			{
				if (EqualityComparer<T>.Default.Equals(collection[i], item))
				{
					return i;
				}
			}
			return -1;
		}
	}

	public static class WebExceptionExtensions
	{
		/// <summary>The failure as a user reads it: the HTTP status when the server answered, else what went wrong.</summary>
		public static string FormatMessage(this WebException exception)
		{
			var response = exception.Response as HttpWebResponse;
			if (response != null)
			{
				return string.Format("{0} {1}", (int)response.StatusCode, response.StatusDescription);
			}
			return exception.Message;
		}
	}

	public static class Int32RectExt
	{
		/// <summary>The smallest rectangle that holds both; an empty one adds nothing.</summary>
		public static Int32Rect Union(Int32Rect a, Int32Rect b)
		{
			if (IsEmpty(a))
			{
				return b;
			}
			if (IsEmpty(b))
			{
				return a;
			}
			int left = Math.Min(a.X, b.X);
			int top = Math.Min(a.Y, b.Y);
			int right = Math.Max(a.X + a.Width, b.X + b.Width);
			int bottom = Math.Max(a.Y + a.Height, b.Y + b.Height);
			return new Int32Rect(left, top, right - left, bottom - top);
		}

		/// <summary>The part both share; Int32Rect.Empty when they do not overlap.</summary>
		public static Int32Rect Intersection(Int32Rect a, Int32Rect b)
		{
			int left = Math.Max(a.X, b.X);
			int top = Math.Max(a.Y, b.Y);
			int right = Math.Min(a.X + a.Width, b.X + b.Width);
			int bottom = Math.Min(a.Y + a.Height, b.Y + b.Height);
			return right > left && bottom > top ? new Int32Rect(left, top, right - left, bottom - top) : Int32Rect.Empty;
		}

		private static bool IsEmpty(Int32Rect rect)
		{
			return rect.Width <= 0 || rect.Height <= 0;
		}
	}
}
