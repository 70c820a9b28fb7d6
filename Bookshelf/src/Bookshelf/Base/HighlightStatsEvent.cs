namespace Bookshelf.Base {
	public sealed class HighlightStatsEvent {
		private string fISBN;
		private int fHighlightDelta;
		private int fNotesDelta;

		public HighlightStatsEvent(string isbn, int highlightDelta, int notesDelta) {
			fISBN = isbn;
			fHighlightDelta = highlightDelta;
			fNotesDelta = notesDelta;
		}

		public string ISBN {
			get {
				return fISBN;
			}
		}

		public int HighlightDelta {
			get {
				return fHighlightDelta;
			}
		}

		public int NotesDelta {
			get {
				return fNotesDelta;
			}
		}
	}
}
