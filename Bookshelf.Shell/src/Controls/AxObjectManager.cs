using System;
using System.Collections.Generic;
using Bookshelf.Base;

namespace Bookshelf.Shell.Controls
{
	/// <summary>
	/// Provides functionality for accessing accessible objects on a page.
	/// </summary>
	public class AxObjectManager
	{
		// fields
		List<AxObject> fAxObjects;
		int fCurrentIndex;
		const int BEFORE = -1;
		const int AFTER = Int32.MaxValue;

		/// <summary>
		/// constructor
		/// </summary>
		public AxObjectManager()
		{
			fAxObjects = new List<AxObject>();
			fCurrentIndex = BEFORE;
		}

		/// <summary>
		/// add accessible object to the list of acc objects on the page
		/// </summary>
		/// <param name="inObject">the object to add</param>
		public void AddObject(AxObject inObject)
		{
			fAxObjects.Add(inObject);
		}

		/// <summary>
		/// clear the list of accessible Objects
		/// </summary>
		public void ClearObjects()
		{
			fAxObjects.Clear();
			fCurrentIndex = BEFORE;
		}

		/// <summary>
		/// get the current object
		/// </summary>
		public AxObject Current
		{
			get
			{
				AxObject result = null;
				if ((fCurrentIndex > BEFORE) && (fCurrentIndex < AFTER) && (fCurrentIndex < fAxObjects.Count))
				{
					result = fAxObjects[fCurrentIndex];
				}

				return result;
			}
		}

		/// <summary>
		/// set current from a WPDFAxObject
		/// </summary>
		/// <param name="inObject">the WPDFAxObject object</param>
		/// <returns>whether there was a current</returns>
		public bool SetCurrentFromObject(WPDFAxObject inObject)
		{
			bool result = false;
			for (int i = 0; i < fAxObjects.Count; i++)
			{
				if (System.Windows.Rect.Intersect(fAxObjects[i].BoundsRect, inObject.GetBoundsRect()) != System.Windows.Rect.Empty)
				{
					fCurrentIndex = i;
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// activate the current object
		/// </summary>
		public void ActivateCurrent()
		{
			if (Current != null)
			{
				Current.Invoke();
			}
		}

		/// <summary>
		/// move the current to the next accessible object
		/// </summary>
		/// <returns>whether there was a next one to move to</returns>
		public bool MoveNext()
		{
			bool result = false;
			if (((fCurrentIndex == BEFORE) && (fAxObjects.Count > 0)) ||
				  ((fCurrentIndex == AFTER) && (fAxObjects.Count > 0)))
			{
				fCurrentIndex = 0;
				result = true;
			}
			else if ((fCurrentIndex != AFTER) && (fCurrentIndex + 1 < fAxObjects.Count))
			{
				++fCurrentIndex;
				result = true;
			}
			else
			{
                // N.b. can go past last object, but then no current object
				fCurrentIndex = AFTER;
			}

			return result;
		}

		/// <summary>
		/// move the current to the previous accessible object
		/// </summary>
		/// <returns>whether there was a previous one to move to</returns>
		public bool MovePrevious()
		{
			bool result = false;
			if (((fCurrentIndex == AFTER) && (fAxObjects.Count > 0)) ||
				((fCurrentIndex == BEFORE) && (fAxObjects.Count > 0)))
			{
				fCurrentIndex = fAxObjects.Count - 1;
				result = true;
			}
			else if ((fCurrentIndex != BEFORE) && (fCurrentIndex - 1 >= 0))
			{
				--fCurrentIndex;
				result = true;
			}
			else
			{
                // N.b. can go past first object, but then no current object
				fCurrentIndex = BEFORE;
			}

			return result;
		}

		/// <summary>
		/// move the current to the next link
		/// </summary>
		/// <returns>whether there was a next one to move to</returns>
		public bool MoveNextLink()
		{
			bool result = false;
			while (result = MoveNext())
			{
				if ((Current != null) && (Current.Type == AxObjType.eAxObjLink))
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// move the current to the previous link
		/// </summary>
		/// <returns>whether there was a previous one to move to</returns>
		public bool MovePreviousLink()
		{
			bool result = false;
			while (result = MovePrevious())
			{
				if ((Current != null) && (Current.Type == AxObjType.eAxObjLink))
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// move the current to the next graphic
		/// </summary>
		/// <returns>whether there was a next one to move to</returns>
		public bool MoveNextGraphic()
		{
			bool result = false;
			while (result = MoveNext())
			{
				if ((Current != null) && (Current.Type == AxObjType.eAxObjGraphic))
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// move the current to the previous graphic
		/// </summary>
		/// <returns>whether there was a previous one to move to</returns>
		public bool MovePreviousGraphic()
		{
			bool result = false;
			while (result = MovePrevious())
			{
				if ((Current != null) && (Current.Type == AxObjType.eAxObjGraphic))
				{
					break;
				}
			}

			return result;
		}
	}
}
