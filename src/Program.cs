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
                using (Bitmap page = new Bitmap(args[i]))
                {
                    processor.ProcessNextPage(page);
                }
            }
            PdfCreator.CreatePDFFrom(processor, args[0]);
            return 0;
        }
    }
}
