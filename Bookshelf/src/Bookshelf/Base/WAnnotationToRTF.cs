using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Bookshelf.Base
{
    /// <summary>Puts highlights and their notes into rich text: for the clipboard or for a file the user picks.</summary>
    public class WAnnotationToRTF : IDisposable
    {
        private readonly List<WAnnotation> fAnnotations = new List<WAnnotation>();

        public void AddAnnotation(WAnnotation inAnnotation)
        {
            if (inAnnotation != null)
            {
                fAnnotations.Add(inAnnotation);
            }
        }

        public bool Empty()
        {
            return fAnnotations.Count == 0;
        }

        /// <summary>Each highlight's text on its highlighter's colour, its note in italics below it.</summary>
        internal string RTF
        {
            get
            {
                StringBuilder colors = new StringBuilder();
                StringBuilder body = new StringBuilder();
                for (int i = 0; i < fAnnotations.Count; i++)
                {
                    WAnnotation a = fAnnotations[i];
                    Color c = a.HighlightColor.IsEmpty ? Color.Yellow : a.HighlightColor;
                    colors.AppendFormat("\\red{0}\\green{1}\\blue{2};", c.R, c.G, c.B);
                    body.AppendFormat("{{\\chcbpat{0}\\cb{0} {1}}}\\par\n", i + 1, Escape(a.SelectedText));
                    if (a.HasNote)
                    {
                        body.AppendFormat("{{\\i {0}}}\\par\n", Escape(a.NoteText));
                    }
                    body.Append("\\par\n");
                }
                return "{\\rtf1\\ansi\\ansicpg1252\\deff0{\\fonttbl{\\f0\\fswiss Arial;}}{\\colortbl;" + colors + "}\n\\f0\\fs22\n" +
                    body + "}";
            }
        }

        private string Text
        {
            get
            {
                StringBuilder text = new StringBuilder();
                foreach (WAnnotation a in fAnnotations)
                {
                    text.AppendLine(a.SelectedText);
                    if (a.HasNote)
                    {
                        text.AppendLine(a.NoteText);
                    }
                    text.AppendLine();
                }
                return text.ToString();
            }
        }

        private static string Escape(string inText)
        {
            StringBuilder rtf = new StringBuilder();
            foreach (char ch in inText.Replace("\r\n", "\n"))
            {
                if (ch == '\\' || ch == '{' || ch == '}')
                {
                    rtf.Append('\\').Append(ch);
                }
                else if (ch == '\n')
                {
                    rtf.Append("\\line ");
                }
                else if (ch > 127)
                {
                    rtf.AppendFormat("\\u{0}?", (short)ch);
                }
                else
                {
                    rtf.Append(ch);
                }
            }
            return rtf.ToString();
        }

        public DataObject GetDataObject()
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.Rtf, RTF);
            data.SetData(DataFormats.UnicodeText, Text);
            return data;
        }

        public void ExportToFile()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Rich Text Format (*.rtf)|*.rtf", DefaultExt = "rtf" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllText(dialog.FileName, RTF, Encoding.ASCII);
                }
            }
        }

        public void Dispose()
        {
            fAnnotations.Clear();
        }
    }
}
