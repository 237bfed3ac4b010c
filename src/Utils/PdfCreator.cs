/*
 * Renders a processed scanned document into an A4 PDF with iTextSharp. For each page it draws the
 * region images, then stamps the shared character-cluster images at every recorded character
 * position, then fills rectangles for the detected lines. Every coordinate is scaled from the
 * source page's pixel size to the PDF page size, and y is flipped because PDF space starts at the
 * bottom-left while image rows grow downward. The cluster images are built once and reused on all
 * pages.
 */
using ScannedDocumentsPostProcessor.Models;
using ScannedDocumentsPostProcessor.Postprocessing;
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ScannedDocumentsPostProcessor.Utils
{

    class PdfCreator
    {

        /// <summary>
        /// Overwrites any file at targetPath because of FileMode.Create; each page needs a non-zero
        /// pixel width and height, since these are the divisors of every scaling step.
        /// </summary>
        public static void CreatePDFFrom(DocumentProcessor processor, String targetPath)
        {
            // Preprocess: calculate the character cluster images
            processor.GetCharacterClusters();

            // Initialize PDF to write to
            using (FileStream fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (Document doc = new Document(PageSize.A4))
            using (PdfWriter writer = PdfWriter.GetInstance(doc, fs))
            {
                // iTextSharp needs the document to be open before NewPage or Add is called.
                doc.Open();

                CharacterClusterModel[] clusters = processor.GetCharacterClusters();
                // One PDF image per cluster, indexed by cluster index, so character positions on
                // any page can look up their glyph without rebuilding it.
                Image[] ccImages = new Image[clusters.Length];
                for (int i = 0; i < clusters.Length; i++)
                {
                    ccImages[i] = Image.GetInstance(clusters[i].GetImage(),
                        new iTextSharp.text.BaseColor(System.Drawing.Color.Transparent));
                }

                // Writing each page
                for (int currentPage = 0; currentPage < processor.GetPageCount(); currentPage++)
                {
                    // Next page
                    doc.NewPage();

                    // 2-parts of a singular page
                    {
                        // Dummy Paragraph to help with the actual creation of the page
                        doc.Add(new Paragraph(" "));


                        {
                            // Part I - Images (scaled and positioned)
                            ImageModel[] imageModels = processor.GetImages(currentPage);
                            Image[] images = new Image[imageModels.Length];

                            // Get the physical document height/width to scale to the PDF height/width
                            int imageWidth = processor.GetPageWidth(currentPage);
                            int imageHeight = processor.GetPageHeight(currentPage);

                            for (int i = 0; i < imageModels.Length; i++)
                            {
                                images[i] = Image.GetInstance(imageModels[i].GetImage(), iTextSharp.text.BaseColor.WHITE);
                            }

                            // Scaling example on A4 (595 x 842 pt) with a 2480 x 3508 px page:
                            // minx 1240 gives x = 1240 * 595 / 2480 = 297.5 pt, and maxy 1754
                            // gives y = (3508 - 1754) * 842 / 3508 = 421 pt.
                            for (int i = 0; i < imageModels.Length; i++)
                            {
                                int width = imageModels[i].GetWidth();
                                int height = imageModels[i].GetHeight();
                                int minx = imageModels[i].GetMinX();
                                int maxy = imageModels[i].GetMaxY();
                                float scaledWidth = width * doc.PageSize.Width / imageWidth;
                                float scaledHeight = height * doc.PageSize.Height / imageHeight;
                                float scaledMinx = minx * doc.PageSize.Width / imageWidth;
                                // SetAbsolutePosition takes the lower-left corner, so the image's
                                // bottom row (maxy) is flipped into PDF space to become the
                                // anchor.
                                float scaledMaxy = (imageHeight - maxy) * doc.PageSize.Height / imageHeight;
                                Image image = images[i];
                                image.SetAbsolutePosition(scaledMinx, scaledMaxy);
                                image.ScaleAbsolute(scaledWidth, scaledHeight);

                                doc.Add(image);
                            }
                        }

                        {
                            // Part II - Character Clusters (scaled and positioned)


                            // Just like before
                            int pageWidth = processor.GetPageWidth(currentPage);
                            int pageHeight = processor.GetPageHeight(currentPage);

                            CharacterPositionModel[] positions = processor.GetCharacterPositions(currentPage);
                            // Characters use the same scaling and flipping as the images, so
                            // glyphs line up with the page raster.
                            for (int i = 0; i < positions.Length; i++)
                            {
                                int width = positions[i].GetWidth();
                                int height = positions[i].GetHeight();
                                int minx = positions[i].GetMinX();
                                int maxy = positions[i].GetMaxY();


                                // Very similar to above
                                float scaledWidth = width * doc.PageSize.Width / pageWidth;
                                float scaledHeight = height * doc.PageSize.Height / pageHeight;
                                float scaledMinx = minx * doc.PageSize.Width / pageWidth;
                                float scaledMaxy = (pageHeight - maxy) * doc.PageSize.Height / pageHeight;
                                // The cluster index must lie inside the clusters array; a null
                                // entry is skipped instead of drawn.
                                Image ccImage = ccImages[positions[i].GetClusterIndex()];
                                if (ccImage != null) {
                                    ccImage.SetAbsolutePosition(scaledMinx, scaledMaxy);
                                    ccImage.ScaleAbsolute(scaledWidth, scaledHeight);

                                    doc.Add(ccImage);
                                }
                            }

                        }

                    }

                    // Part III - Draw lines over the page


                    LineModel[] lines = processor.GetLines(currentPage);
                    foreach (LineModel lm in lines)
                    {

                        // DirectContent paints over whatever was already added to the page with
                        // doc.Add, so the lines end up on top of the images and glyphs.
                        PdfContentByte cb = writer.DirectContent;

                        cb.SetColorFill(iTextSharp.text.BaseColor.BLACK);

                        // Line drawing coordinates
                        int x1 = lm.X0;
                        int y1 = lm.Y0;
                        int x2 = lm.X1;
                        int y2 = lm.Y1;


                        // Adjust coordinates based on size change
                        float fx1 = x1 * doc.PageSize.Width / processor.GetPageWidth(currentPage);
                        // Worked example on a 2480 px wide page: X0 = X1 = 100 gives fx1 = 100 *
                        // 595 / 2480 = 23.99 and fx2 = 101 * 595 / 2480 = 24.23, so a
                        // one-pixel-wide line becomes a strip about 0.24 pt wide.
                        float fx2 = (x2 + 1) * doc.PageSize.Width / processor.GetPageWidth(currentPage);

                        // The y values are flipped like the image anchors, so y2 + 1 ends up below
                        // y1 in PDF space, and the rectangle still closes.
                        float fy1 = (processor.GetPageHeight(currentPage) - y1) * doc.PageSize.Height / processor.GetPageHeight(currentPage);
                        float fy2 = (processor.GetPageHeight(currentPage) - (y2 + 1)) * doc.PageSize.Height / processor.GetPageHeight(currentPage);


                        // The line is drawn as a filled axis-aligned rectangle spanning its two
                        // corner points, so a thin strip gives the stroke thickness. The corners
                        // are inclusive, so the far edge lies one pixel beyond X1 and Y1.
                        cb.MoveTo(fx1, fy1);
                        cb.LineTo(fx2, fy1);
                        cb.LineTo(fx2, fy2);
                        cb.LineTo(fx1, fy2);
                        cb.Fill();
                        cb.Stroke();

                    }

                }

                // The last page is completed here, before the using blocks dispose of the writer
                // and the file stream.
                doc.Close();
            }
        }
    }
}
