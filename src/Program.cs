using ScannedDocumentsPostProcessor.Postprocessing;
using ScannedDocumentsPostProcessor.Utils;
using System;
using System.Drawing;

namespace ScannedDocumentsPostProcessor
{
    class Program
    {
        /// <summary>
        /// Turns the page images given after the output path into one PDF, in the order given.
        /// </summary>
        internal static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ScannedDocumentsPostProcessor.exe OUTPUT.pdf PAGE.png [PAGE.png ...]");
                return 1;
            }

            DocumentProcessor processor = new DocumentProcessor(args.Length - 1);
            processor._stateReporter = (phase, stepsTotal, stepsCurrent) =>
                Console.WriteLine("{0} {1}/{2}", phase, stepsCurrent, stepsTotal);
            for (int i = 1; i < args.Length; i++)
            {
                // Mono's GDI+ locks no indexed image as 24 bpp and refuses a resolution of 0: hand on
                // a 32-bit copy with the file's resolution, or 96 dpi where the file has none.
                using (Bitmap file = new Bitmap(args[i]))
                using (Bitmap page = new Bitmap(file))
                {
                    page.SetResolution(file.HorizontalResolution > 0 ? file.HorizontalResolution : 96,
                        file.VerticalResolution > 0 ? file.VerticalResolution : 96);
                    processor.ProcessNextPage(page);
                }
            }
            PdfCreator.CreatePDFFrom(processor, args[0]);
            return 0;
        }
    }
}
