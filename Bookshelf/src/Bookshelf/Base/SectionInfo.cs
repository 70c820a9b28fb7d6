using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Bookshelf.Base {

	public class SectionInfo {
		private int fSectionID;
		private int fLocationID;
		private SILocationType fLocationType;
		private string fLinkValue;
		private bool fLinkValid;
		private WAnnotation fAnnotation;
		private WDashBookmark fBookmark;
		private bool fAnnotationFound;

		public SectionInfo(int inSectionID, int inLocationID, SILocationType inType) {
			fSectionID = inSectionID;
			fLocationID = inLocationID;
			fLocationType = inType;
			fLinkValue = null;
			fLinkValid = true;
			fAnnotation = null;
			fBookmark = null;
			fAnnotationFound = true;
		}

		public SectionInfo() {
			fSectionID = -1;
			fLocationID = -1;
			fLocationType = SILocationType.None;
			fLinkValue = null;
			fLinkValid = true;
			fAnnotation = null;
			fBookmark = null;
			fAnnotationFound = true;
		}

		public int SectionID {
			get {
				return fSectionID;
			}
			set {
				fSectionID = value;
			}
		}

		public bool HasSectionID {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				return fSectionID != -1;
			}
		}

		public int LocationID {
			get {
				return fLocationID;
			}
		}

		public bool HasLocationID {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				return fLocationID != -1;
			}
		}

		public SILocationType LocationType {
			get {
				return fLocationType;
			}
		}

		public bool IsElementLocation {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				return fLocationType == SILocationType.ElementID;
			}
		}

		public bool IsProcInstructionLocation {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				return fLocationType == SILocationType.ProcessingInstructionID;
			}
		}

		public string LinkValue {
			get {
				return fLinkValue;
			}
			set {
				fLinkValue = value;
			}
		}

		public bool LinkValid {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				return fLinkValid;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set {
				fLinkValid = value;
			}
		}

		public WAnnotation Annotation {
			get {
				return fAnnotation;
			}
			set {
				fAnnotation = value;
			}
		}

		public WDashBookmark Bookmark {
			get {
				return fBookmark;
			}
			set {
				fBookmark = value;
			}
		}

		public bool AnnotationFound {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				return fAnnotationFound;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set {
				fAnnotationFound = value;
			}
		}

		public bool XMLBookmark {
			[return: MarshalAs(UnmanagedType.U1)]
			get {
				WDashBookmark bookmark = fBookmark;
				return bookmark != null && bookmark.IsXMLBookmark();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Equals(SectionInfo other) {
			if (ReferenceEquals(this, other)) {
				return true;
			}
			if (ReferenceEquals(null, other)) {
				return false;
			}
			if (other.fSectionID != fSectionID) {
				return false;
			}
			if (other.fLocationID != fLocationID) {
				return false;
			}
			if (other.fLocationType != fLocationType) {
				return false;
			}
			if (other.fLinkValid != fLinkValid) {
				return false;
			}
			if (other.fAnnotationFound != fAnnotationFound) {
				return false;
			}
			if (other.fLinkValue != null) {
				if (fLinkValue == null || !fLinkValue.Equals(other.fLinkValue)) {
					return false;
				}
			} else if (fLinkValue != null) {
				return false;
			}
			WAnnotation otherAnnotation = other.fAnnotation;
			if (otherAnnotation != null) {
				if (fAnnotation == null || !fAnnotation.Equals(otherAnnotation)) {
					return false;
				}
			} else if (fAnnotation != null) {
				return false;
			}
			WDashBookmark otherBookmark = other.fBookmark;
			if (otherBookmark != null) {
				if (fBookmark == null || !fBookmark.Equals(otherBookmark)) {
					return false;
				}
			} else if (fBookmark != null) {
				return false;
			}
			return true;
		}

		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool op_Equality(SectionInfo left, SectionInfo right) {
			bool result = false;
			if (ReferenceEquals(null, left) && ReferenceEquals(null, right)) {
				result = true;
			} else if (!ReferenceEquals(null, left) && !ReferenceEquals(null, right)) {
				result = left.Equals(right);
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator <(SectionInfo left, SectionInfo right) {
			bool result = false;
			if (!ReferenceEquals(null, left) && !ReferenceEquals(null, right)) {
				int leftSection = left.fSectionID;
				int rightSection = right.fSectionID;
				if (leftSection < rightSection) {
					result = true;
				} else if (leftSection == rightSection) {
					result = left.fLocationID < right.fLocationID;
				}
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator >(SectionInfo left, SectionInfo right) {
			bool result = false;
			if (!ReferenceEquals(null, left) && !ReferenceEquals(null, right)) {
				int leftSection = left.fSectionID;
				int rightSection = right.fSectionID;
				if (leftSection > rightSection) {
					result = true;
				} else if (leftSection == rightSection) {
					result = left.fLocationID > right.fLocationID;
				}
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator <=(SectionInfo left, SectionInfo right) {
			return op_Equality(left, right) || left < right;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator >=(SectionInfo left, SectionInfo right) {
			return op_Equality(left, right) || left > right;
		}

		public enum SILocationType : int {
			None = -1,
			ElementID = 0,
			ProcessingInstructionID = 1,
		}
	}
}
