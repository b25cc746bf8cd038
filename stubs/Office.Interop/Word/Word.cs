// Host stand-in for Microsoft.Office.Interop.Word (the Word editor Outlook hands out through
// Inspector.WordEditor): the interfaces as far as the add-in reads them, and an in-memory document whose
// text is the mail's plain body and whose selection is a character range in it.
using System;

namespace Microsoft.Office.Interop.Word
{
    public interface Document
    {
        Application Application { get; }
    }

    public interface Application
    {
        Selection Selection { get; }
    }

    public interface Selection
    {
        int Start { get; set; }
        int End { get; set; }
    }

    /// <summary>Named by the add-in (a using alias); no member is used.</summary>
    public interface Range
    {
    }
}

namespace Microsoft.Office.Interop.Word.InMemory
{
    /// <summary>A document over a text the owner supplies (the mail's plain body); one selection.</summary>
    public class DocumentObject : Document, Application, Selection
    {
        private readonly Func<string> text;
        private int start;
        private int end;

        public DocumentObject(Func<string> text)
        {
            this.text = text;
        }

        public Application Application => this;

        public Selection Selection => this;

        /// <summary>Start of the selection; moving it past the end moves the end with it, as in Word.</summary>
        public int Start
        {
            get => start;
            set
            {
                start = Clamp(value);
                if (end < start) end = start;
            }
        }

        /// <summary>End of the selection; moving it before the start moves the start with it, as in Word.</summary>
        public int End
        {
            get => end;
            set
            {
                end = Clamp(value);
                if (start > end) start = end;
            }
        }

        private int Clamp(int position) => Math.Max(0, Math.Min(position, (text() ?? string.Empty).Length));
    }
}
