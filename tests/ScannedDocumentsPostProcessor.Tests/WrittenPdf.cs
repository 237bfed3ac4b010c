extern alias lgpl;

using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using lgpl::iTextSharp.text.pdf;

namespace ScannedDocumentsPostProcessor.Tests
{
    /// <summary>
    /// Reads back what a page of a written PDF holds and draws.
    /// </summary>
    class WrittenPdf
    {
        private PdfReader _reader;

        public WrittenPdf(string path)
        {
            _reader = new PdfReader(path);
        }

        public int PageCount
        {
            get { return _reader.NumberOfPages; }
        }

        /// <summary>
        /// The page's image objects, by the name its content draws them with.
        /// </summary>
        public Dictionary<string, PdfDictionary> Images(int page)
        {
            Dictionary<string, PdfDictionary> images = new Dictionary<string, PdfDictionary>();
            PdfDictionary xobjects = _reader.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            foreach (PdfName name in xobjects.Keys)
            {
                images.Add(name.ToString(), (PdfDictionary)PdfReader.GetPdfObject(xobjects.Get(name)));
            }
            return images;
        }

        /// <summary>
        /// Each image drawn on the page: its name and the rectangle it fills (x, y, width, height in
        /// points).
        /// </summary>
        public List<KeyValuePair<string, float[]>> Placements(int page)
        {
            string content = Encoding.ASCII.GetString(_reader.GetPageContent(page));
            List<KeyValuePair<string, float[]>> placements = new List<KeyValuePair<string, float[]>>();
            foreach (Match m in Regex.Matches(content, @"([-\d.]+) 0 0 ([-\d.]+) ([-\d.]+) ([-\d.]+) cm\s*(/\S+) Do"))
            {
                float[] box = { float.Parse(m.Groups[3].Value), float.Parse(m.Groups[4].Value), float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value) };
                placements.Add(new KeyValuePair<string, float[]>(m.Groups[5].Value, box));
            }
            return placements;
        }

        /// <summary>
        /// The filled four-cornered paths of the page, as x0, y0, x1, y1 of their first and third
        /// corners.
        /// </summary>
        public List<float[]> FilledBars(int page)
        {
            string content = Encoding.ASCII.GetString(_reader.GetPageContent(page));
            List<float[]> bars = new List<float[]>();
            foreach (Match m in Regex.Matches(content, @"([-\d.]+) ([-\d.]+) m\s+[-\d.]+ [-\d.]+ l\s+([-\d.]+) ([-\d.]+) l\s+[-\d.]+ [-\d.]+ l\s+f"))
            {
                bars.Add(new[] { float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value), float.Parse(m.Groups[4].Value) });
            }
            return bars;
        }
    }
}
