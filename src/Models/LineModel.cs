namespace ScannedDocumentsPostProcessor.Models
{
    /// <summary>
    /// A ruling line found by LineFinder: the box from (X0, Y0) to (X1, Y1) in page pixels, both
    /// corners inclusive, and its thickness, the smaller side of that box.
    /// </summary>
    class LineModel
    {
        public int X0 { get; private set; }

        public int Y0 { get; private set; }

        public int X1 { get; private set; }

        public int Y1 { get; private set; }

        public int Thickness { get; private set; }

        public void SetValues(int x0, int y0, int x1, int y1, int thickness)
        {
            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
            Thickness = thickness;
        }
    }
}
