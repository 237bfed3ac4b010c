// Stand-in for iTextSharp 5 (namespaces iTextSharp.text and iTextSharp.text.pdf), which NuGet does
// not serve here. It holds only the members that PdfCreator calls and hands each one to
// iTextSharp.LGPLv2.Core, which writes the PDF. That package has the same namespaces, so it is
// referenced under the extern alias lgpl; its BaseColor names White and Black differently and its
// Image.GetInstance takes no System.Drawing.Image, which is what this file bridges.
extern alias lgpl;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace iTextSharp.text
{
    public class Rectangle
    {
        internal readonly lgpl::iTextSharp.text.Rectangle Real;

        internal Rectangle(lgpl::iTextSharp.text.Rectangle real)
        {
            Real = real;
        }

        public float Width
        {
            get { return Real.Width; }
        }

        public float Height
        {
            get { return Real.Height; }
        }
    }

    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(lgpl::iTextSharp.text.PageSize.A4);
    }

    public class Paragraph
    {
        internal readonly lgpl::iTextSharp.text.Paragraph Real;

        public Paragraph(string text)
        {
            Real = new lgpl::iTextSharp.text.Paragraph(text);
        }
    }

    public class BaseColor
    {
        public static readonly BaseColor WHITE = new BaseColor(Color.White);
        public static readonly BaseColor BLACK = new BaseColor(Color.Black);

        internal readonly Color Color;
        internal readonly lgpl::iTextSharp.text.BaseColor Real;

        public BaseColor(Color color)
        {
            Color = color;
            Real = new lgpl::iTextSharp.text.BaseColor(color);
        }
    }

    public class Image
    {
        internal readonly lgpl::iTextSharp.text.Image Real;

        private Image(lgpl::iTextSharp.text.Image real)
        {
            Real = real;
        }

        /// <summary>
        /// The image is drawn over the key colour, so its transparent pixels take that colour, or stay
        /// transparent where the key colour is itself transparent. The pixels go on as PNG, without
        /// loss, and the PNG's alpha becomes the image's soft mask.
        /// </summary>
        public static Image GetInstance(System.Drawing.Image image, BaseColor color)
        {
            PixelFormat format = color.Color.A == 255 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
            using (Bitmap keyed = new Bitmap(image.Width, image.Height, format))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(keyed))
                {
                    g.Clear(color.Color);
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                keyed.Save(png, ImageFormat.Png);
                return new Image(lgpl::iTextSharp.text.Image.GetInstance(png.ToArray()));
            }
        }

        public void SetAbsolutePosition(float absoluteX, float absoluteY)
        {
            Real.SetAbsolutePosition(absoluteX, absoluteY);
        }

        public void ScaleAbsolute(float newWidth, float newHeight)
        {
            Real.ScaleAbsolute(newWidth, newHeight);
        }
    }

    public class Document : IDisposable
    {
        internal readonly lgpl::iTextSharp.text.Document Real;

        public Document(Rectangle pageSize)
        {
            Real = new lgpl::iTextSharp.text.Document(pageSize.Real);
        }

        public Rectangle PageSize
        {
            get { return new Rectangle(Real.PageSize); }
        }

        public void Open()
        {
            Real.Open();
        }

        public bool NewPage()
        {
            return Real.NewPage();
        }

        public bool Add(Paragraph paragraph)
        {
            return Real.Add(paragraph.Real);
        }

        public bool Add(Image image)
        {
            return Real.Add(image.Real);
        }

        public void Close()
        {
            Real.Close();
        }

        public void Dispose()
        {
            Real.Dispose();
        }
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfContentByte
    {
        private readonly lgpl::iTextSharp.text.pdf.PdfContentByte _real;

        internal PdfContentByte(lgpl::iTextSharp.text.pdf.PdfContentByte real)
        {
            _real = real;
        }

        public void SetColorFill(BaseColor color)
        {
            _real.SetColorFill(color.Real);
        }

        public void MoveTo(float x, float y)
        {
            _real.MoveTo(x, y);
        }

        public void LineTo(float x, float y)
        {
            _real.LineTo(x, y);
        }

        public void Fill()
        {
            _real.Fill();
        }

        public void Stroke()
        {
            _real.Stroke();
        }
    }

    public class PdfWriter : IDisposable
    {
        private readonly lgpl::iTextSharp.text.pdf.PdfWriter _real;

        private PdfWriter(lgpl::iTextSharp.text.pdf.PdfWriter real)
        {
            _real = real;
        }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            return new PdfWriter(lgpl::iTextSharp.text.pdf.PdfWriter.GetInstance(document.Real, os));
        }

        public PdfContentByte DirectContent
        {
            get { return new PdfContentByte(_real.DirectContent); }
        }

        public void Dispose()
        {
            _real.Dispose();
        }
    }
}
