using System;

namespace ScannedDocumentsPostProcessor.Preprocessing
{
    /// <summary>
    /// Pomocná třída určující pravoúhlý rámeček kolem nalezeného komponentu (symbolu)
    /// </summary>
    internal class ComponentBoundingBox
    {
        /// <summary>
        /// Minimální x
        /// </summary>
        private int minX;

        /// <summary>
        /// Maximální x
        /// </summary>
        private int maxX;

        /// <summary>
        /// Minimální y
        /// </summary>
        private int minY;

        /// <summary>
        /// Maximální y
        /// </summary>
        private int maxY;

        /// <summary>
        /// Index štítku
        /// </summary>
        private int labelIndex;

        /// <summary>
        /// Vytáhne střed komponentu na střed druhého komponentu
        /// </summary>
        /// <param name="box">Komponent, na který se má střed přeložit</param>
        public void AdjustTo(ComponentBoundingBox box)
        {
            //  vypočíst rozdíl mezi středem tohoto componentu a druhého componentu
            int adjX = (this.Width - box.Width);
            // Integer division truncates toward zero, so an odd width difference shifts by one
            // pixel less; for example, widths 9 and 6 give a shift of 1, not 1.5.
            adjX /= 2;
            int adjY = (this.Height - box.Height);
            adjY /= 2;
            // přeložit
            this.minX += adjX;
            this.minY += adjY;
            // The box is resized to exactly the other box's extent after the shift, so Width and
            // Height become equal to those of the target box.
            this.maxX = this.minX + box.maxX - box.minX;
            this.maxY = this.minY + box.maxY - box.minY;
        }

        /// <summary>
        /// Default konstruktor
        /// </summary>
        public ComponentBoundingBox()
        {
            // An empty box starts inverted so that the first Min/Max update sets the bounds; until
            // then Width and Height are negative.
            minX = int.MaxValue;
            minY = int.MaxValue;
            maxX = int.MinValue;
            maxY = int.MinValue;
        }

        /// <summary>
        /// Dostane nebo nastaví minímální x-ovou souřadnici
        /// </summary>
        public int MinX { get { return minX; } set { minX = value; } }

        /// <summary>
        /// Dostane nebo nastaví maximální x-ovou souřadnici
        /// </summary>
        public int MaxX { get { return maxX; } set { maxX = value; } }

        /// <summary>
        /// Dostane nebo nastaví minimální y-ovou souřadnici
        /// </summary>
        public int MinY { get { return minY; } set { minY = value; } }

        /// <summary>
        /// Dostane nebo nastaví maximální y-ovou souřadnici
        /// </summary>
        public int MaxY { get { return maxY; } set { maxY = value; } }

        /// <summary>
        /// Dostane šířku komponentu
        /// </summary>
        public int Width { get { return (maxX - minX) + 1; } }

        /// <summary>
        /// Dostane výšku komponentu
        /// </summary>
        public int Height { get { return (maxY - minY) + 1; } }

        /// <summary>
        /// Dostane nebo nastaví index štítku
        /// </summary>
        public int LabelIndex { get { return labelIndex; } set { labelIndex = value; } }

        /// <summary>
        /// Index stránky
        /// </summary>
        private int pageIndex;

        /// <summary>
        /// Dostane nebo nastaví index stránky na které je symbol přítomen
        /// </summary>
        public int PageIndex { get { return pageIndex; } set { pageIndex = value; } }
    }
}
