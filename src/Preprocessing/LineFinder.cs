/*
 * Finds long, thin horizontal and vertical line segments in a row-major boolean image, where false
 * pixels are foreground, and can blank them out. Each scan direction collects runs of foreground
 * along rows or columns, bridging gaps of up to two background pixels and keeping only runs of
 * more than width / 20 foreground pixels, stored as LineSegmentElementar. Runs in adjacent rows or
 * columns whose spans overlap are linked as neighbours, getLineSegmentOfElementar groups linked
 * runs into one LineModel bounding box, and groups thicker than maxThickness are dropped.
 * RemoveLineSegments then sets the found rectangles to background.
 */
using ScannedDocumentsPostProcessor.Models;
using System;
using System.Collections.Generic;

namespace ScannedDocumentsPostProcessor.Preprocessing {
    /// <summary>
    /// One run of foreground pixels within a single row or column, with its inclusive endpoints,
    /// the runs linked to it and the LineModel it was grouped into.
    /// </summary>
    class LineSegmentElementar {
        private int x0;
        private int y0;
        private int x1;
        private int y1;
        private LineSegmentElementar[] neighbours;

        /// <summary>
        /// Stays null until the run is grouped; a non-null value marks the run as already visited.
        /// </summary>
        private LineModel lineSegment;

        public LineSegmentElementar(int x0, int y0, int x1, int y1) {
            lineSegment = null;

            this.x0 = x0;
            this.y0 = y0;
            this.x1 = x1;
            this.y1 = y1;
        }

        public int X0 {
            get { return x0; }
        }

        public int Y0 {
            get { return y0; }
        }

        public int X1 {
            get { return x1; }
        }

        public int Y1 {
            get { return y1; }
        }

        public LineSegmentElementar[] Neigbours {
            get { return neighbours; }
            set { neighbours = value; }
        }

        public LineModel LineSegment {
            get { return lineSegment; }
            set { lineSegment = value; }
        }
    }

    class LineFinder {
        private bool[] image;
        private int width;
        private int height;
        /// <summary>
        /// Largest thickness in pixels a group may have and still count as a line.
        /// </summary>
        private int maxThickness;

        public int MaxThickness {
            get { return maxThickness; }
        }

        //NOT ROBUST, DANGER OF NEGATIVE VALUE IN dpi!!!
        public LineFinder(bool[] image, int width, int height, int dpi) {
            this.image = image;
            this.width = width;
            this.height = height;
            double documentHeight = (double)height / dpi;
            // Works out to 0.025 * dpi, since height cancels. Example: dpi 300 gives 7.5, which
            // Math.Round rounds to the even value 8.
            maxThickness = (int)Math.Round(0.025 * height / documentHeight);
        }

        /// <summary>
        /// maxThickness is 0.025 inch in pixels. Example: a 2200 pixel image described as 11 inches
        /// has 200 pixels per inch, so maxThickness is 5.
        /// </summary>
        public LineFinder(bool[] image, int width, int height, double heightInches) {
            this.image = image;
            this.width = width;
            this.height = height;
            //NOT ROBUST, DANGER OF NEGATIVE VALUE!!!
            maxThickness = (int)Math.Round(0.025 * height / heightInches);
        }

        /// <summary>
        /// Returns a copy of input with each segment's inclusive rectangle set to background.
        /// Indexing uses this finder's width, so input must have the same dimensions as the scanned
        /// image.
        /// </summary>
        public bool[] RemoveLineSegments(bool[] input, LineModel[] lineSegments) {
            bool[] result = new bool[input.Length];
            for (int i = 0; i < input.Length; i++) {
                result[i] = input[i];
            }

            foreach (LineModel segment in lineSegments) {
                int x0 = segment.X0;
                int y0 = segment.Y0;
                int x1 = segment.X1;
                int y1 = segment.Y1;
                for (int x = x0; x <= x1; x++) {
                    for (int y = y0; y <= y1; y++) {
                        result[x + y * width] = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// minLength comes from the width for both directions. Example: a 2000 pixel wide image
        /// needs runs of more than 100 foreground pixels. Horizontal results enter the list before
        /// vertical ones.
        /// </summary>
        public LineModel[] GetLineSegments() {
            int gap = 2;//gap that is allowed within a linesegment
            int minLength = width / 20;//below this length the line is removed

            List<LineModel> lines = new List<LineModel>();
            GetHorizontalLineSegments(lines, gap, minLength);
            GetVerticalLineSegments(lines, gap, minLength);

            return lines.ToArray();
        }

        /// <summary>
        /// Runs are collected row by row from the top, left to right, so elements end up ordered by
        /// row, which the neighbour search needs to stop early.
        /// </summary>
        public void GetHorizontalLineSegments(List<LineModel> lineSegments, int gap,
            int minLength) {
            List<LineSegmentElementar> lineSegmentElementaries = new List<LineSegmentElementar>();

            //whoch pixels white?
            int x0 = 0;
            int x1 = 0;
            int y0 = 0;
            int y1 = 0;
            bool inRun = false;
            // counter counts consecutive background pixels; segmentLength counts only the
            // foreground pixels of the current run, not bridged gaps.
            int counter = 0;
            int segmentLength = 0;

            for (int y = 0; y < height; y++) {
                inRun = false;
                counter = 0;
                segmentLength = 0;
                //start line traversing
                for (int x = 0; x < width; x++) {
                    if (image[x + y * width] == false) {
                        segmentLength++;
                        if (counter > 0) {
                            counter = 0;
                        }
                        if (inRun == false) {
                            x0 = x;
                            y0 = y;

                            inRun = true;
                        } else {
                            // The end moves only on foreground pixels, so a run ends at its last
                            // foreground pixel and not inside the trailing gap.
                            x1 = x;
                            y1 = y;
                        }
                    } else {
                        counter++;
                        // A run ends at the third consecutive background pixel. Example: 50
                        // foreground, 2 background and 60 foreground pixels form one run with
                        // segmentLength 110, while 3 background pixels would split it.
                        if (inRun && counter > gap) {
                            inRun = false;

                            if (segmentLength > minLength) {
                                lineSegmentElementaries.Add(new LineSegmentElementar(x0, y0, x1, y1));
                            }
                            segmentLength = 0;
                        }
                    }
                }
                // A run still open at the end of the row is closed here, since the row ended
                // without a gap.
                if (inRun && segmentLength > minLength) {
                    lineSegmentElementaries.Add(new LineSegmentElementar(x0, y0, x1, y1));
                }
            }

            LineSegmentElementar[] elements = lineSegmentElementaries.ToArray();

            //search for neigbours for each element
            for (int i = 0; i < elements.Length; i++) {
                List<LineSegmentElementar> neighboursList = new List<LineSegmentElementar>();

                // Searches backward through earlier rows; only the row directly above can hold
                // neighbours, and the break is valid because elements are ordered by row.
                int counterTmp = i;
                int tmpY = elements[i].Y0;
                int tmpX0 = elements[i].X0;
                int tmpX1 = elements[i].X1;
                //to top
                while (true) {
                    counterTmp--;

                    //end reached
                    if (counterTmp < 0) {
                        break;
                    }

                    //reached a distant line
                    if (elements[counterTmp].Y0 < tmpY - 1) {
                        break;
                    }

                    //the same line?
                    if (tmpY == elements[counterTmp].Y0) {
                        // Runs in the same row never overlap, so they are passed over without
                        // testing.
                        continue;
                    }

                    //are overlapping?
                    int xNeigbourStart = elements[counterTmp].X0;
                    int xNeigbourEnd = elements[counterTmp].X1;
                    // Together the four tests accept any overlap of the two inclusive x ranges,
                    // including one range lying inside the other; sharing a single column counts.
                    if (tmpX0 <= xNeigbourStart && xNeigbourStart <= tmpX1
                        || tmpX0 <= xNeigbourEnd && xNeigbourEnd <= tmpX1
                        || xNeigbourStart <= tmpX0 && tmpX0 <= xNeigbourEnd
                        || xNeigbourStart <= tmpX1 && tmpX1 <= xNeigbourEnd) {
                        neighboursList.Add(elements[counterTmp]);
                    }
                }

                // The forward search mirrors the backward one for the row below; because overlap
                // is symmetric, two linked runs list each other as neighbours.
                counterTmp = i;
                //to bottom
                while (true) {
                    counterTmp++;

                    //end reached
                    if (counterTmp > elements.Length - 1) {
                        break;
                    }

                    //reached a distant line
                    if (elements[counterTmp].Y0 > tmpY + 1) {
                        break;
                    }

                    //the same line?
                    if (tmpY == elements[counterTmp].Y0) {
                        continue;
                    }

                    //are overlapping?
                    int xNeigbourStart = elements[counterTmp].X0;
                    int xNeigbourEnd = elements[counterTmp].X1;
                    if (tmpX0 <= xNeigbourStart && xNeigbourStart <= tmpX1
                        || tmpX0 <= xNeigbourEnd && xNeigbourEnd <= tmpX1
                        || xNeigbourStart <= tmpX0 && tmpX0 <= xNeigbourEnd
                        || xNeigbourStart <= tmpX1 && tmpX1 <= xNeigbourEnd) {
                        neighboursList.Add(elements[counterTmp]);
                    }
                }

                elements[i].Neigbours = neighboursList.ToArray();
            }

            // Every run not yet grouped seeds a new group, so each run joins exactly one group. A
            // rejected thick group still tags its runs, so they are not tried again as part of
            // another group.
            foreach (LineSegmentElementar tmpLine in elements) {
                if (tmpLine.LineSegment == null) {
                    LineModel segment = getLineSegmentOfElementar(tmpLine);
                    // Thickness is the smaller extent of the group's box, so a tall stack of long
                    // runs is rejected.
                    if (segment.Thickness <= maxThickness) {
                        lineSegments.Add(segment);
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as the horizontal pass with rows and columns swapped: runs are collected
        /// column by column, so elements are ordered by column, and neighbours are runs in the
        /// column directly left or right whose y ranges overlap. The minLength passed from
        /// GetLineSegments is based on the image width even here.
        /// </summary>
        public void GetVerticalLineSegments(List<LineModel> lineSegments, int gap, int minLength) {
            List<LineSegmentElementar> lineSegmentElementaries = new List<LineSegmentElementar>();

            //whoch pixels white?
            int x0 = 0;
            int x1 = 0;
            int y0 = 0;
            int y1 = 0;
            bool inRun = false;
            int counter = 0;
            int segmentLength = 0;

            for (int x = 0; x < width; x++) {
                inRun = false;
                counter = 0;
                segmentLength = 0;
                //start line traversing
                for (int y = 0; y < height; y++) {
                    if (image[x + y * width] == false) {
                        segmentLength++;
                        if (counter > 0) {
                            counter = 0;
                        }
                        if (inRun == false) {
                            x0 = x;
                            y0 = y;

                            inRun = true;
                        } else {
                            x1 = x;
                            y1 = y;
                        }
                    } else {
                        counter++;
                        if (inRun && counter > gap) {
                            inRun = false;

                            if (segmentLength > minLength) {
                                lineSegmentElementaries.Add(new LineSegmentElementar(x0, y0, x1, y1));
                            }
                            segmentLength = 0;
                        }
                    }
                }
                // Closes a run still open at the bottom of the column.
                if (inRun && segmentLength > minLength) {
                    lineSegmentElementaries.Add(new LineSegmentElementar(x0, y0, x1, y1));
                }
            }

            LineSegmentElementar[] elements = lineSegmentElementaries.ToArray();

            //search for neigbours for each element
            for (int i = 0; i < elements.Length; i++) {
                List<LineSegmentElementar> neighboursList = new List<LineSegmentElementar>();

                int counterTmp = i;
                int tmpX = elements[i].X0;
                int tmpY0 = elements[i].Y0;
                int tmpY1 = elements[i].Y1;
                //to the left
                while (true) {
                    counterTmp--;

                    //end reached
                    if (counterTmp < 0) {
                        break;
                    }

                    //reached a distant line
                    if (elements[counterTmp].X0 < tmpX - 1) {
                        break;
                    }

                    //the same line?
                    if (tmpX == elements[counterTmp].X0) {
                        continue;
                    }

                    //are overlapping?
                    int yNeigbourStart = elements[counterTmp].Y0;
                    int yNeigbourEnd = elements[counterTmp].Y1;
                    if (tmpY0 <= yNeigbourStart && yNeigbourStart <= tmpY1
                        || tmpY0 <= yNeigbourEnd && yNeigbourEnd <= tmpY1
                        || yNeigbourStart <= tmpY0 && tmpY0 <= yNeigbourEnd
                        || yNeigbourStart <= tmpY1 && tmpY1 <= yNeigbourEnd) {
                        neighboursList.Add(elements[counterTmp]);
                    }
                }

                counterTmp = i;
                //to the right
                while (true) {
                    counterTmp++;

                    //end reached
                    if (counterTmp > elements.Length - 1) {
                        break;
                    }

                    //reached a distant line
                    if (elements[counterTmp].X0 > tmpX + 1) {
                        break;
                    }

                    //the same line?
                    if (tmpX == elements[counterTmp].X0) {
                        continue;
                    }

                    //are overlapping?
                    int yNeigbourStart = elements[counterTmp].Y0;
                    int yNeigbourEnd = elements[counterTmp].Y1;
                    if (tmpY0 <= yNeigbourStart && yNeigbourStart <= tmpY1
                        || tmpY0 <= yNeigbourEnd && yNeigbourEnd <= tmpY1
                        || yNeigbourStart <= tmpY0 && tmpY0 <= yNeigbourEnd
                        || yNeigbourStart <= tmpY1 && tmpY1 <= yNeigbourEnd) {
                        neighboursList.Add(elements[counterTmp]);
                    }
                }

                elements[i].Neigbours = neighboursList.ToArray();
            }

            foreach (LineSegmentElementar tmpLine in elements) {
                if (tmpLine.LineSegment == null) {
                    LineModel segment = getLineSegmentOfElementar(tmpLine);
                    if (segment.Thickness <= maxThickness) {
                        lineSegments.Add(segment);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first flood over neighbour links from line, building the bounding box of all
        /// reachable runs. A run is tagged with the new segment when it is pushed, the start run
        /// included, so each run is pushed at most once and runs already tagged by another group
        /// are not entered. Every reached run must have Neigbours set, which the neighbour search
        /// in both scan methods does for all of its elements.
        /// </summary>
        public LineModel getLineSegmentOfElementar(LineSegmentElementar line) {
            Stack<LineSegmentElementar> grayStack = new Stack<LineSegmentElementar>();
            LineModel newSegment = new LineModel();

            grayStack.Push(line);
            line.LineSegment = newSegment;
            LineSegmentElementar currentElement = null;

            //initial values
            int x0Min = int.MaxValue;
            int x1Max = int.MinValue;
            int y0Min = int.MaxValue;
            int y1Max = int.MinValue;

            while (grayStack.Count > 0) {
                currentElement = grayStack.Pop();

                if (currentElement.X0 < x0Min) {
                    x0Min = currentElement.X0;
                }
                if (currentElement.Y0 < y0Min) {
                    y0Min = currentElement.Y0;
                }
                if (currentElement.X1 > x1Max) {
                    x1Max = currentElement.X1;
                }
                if (currentElement.Y1 > y1Max) {
                    y1Max = currentElement.Y1;
                }

                for (int i = 0; i < currentElement.Neigbours.Length; i++) {
                    if (currentElement.Neigbours[i].LineSegment == null) {
                        currentElement.Neigbours[i].LineSegment = newSegment;

                        grayStack.Push(currentElement.Neigbours[i]);
                    }
                }
            }

            //Calculate width and height
            int xLength = x1Max - x0Min;
            int yLength = y1Max - y0Min;
            // Lengths are coordinate differences, not pixel counts: a group covering x 100 to 900
            // and rows 50 to 53 has xLength 800 and yLength 3, so thickness 3, and a single-row
            // run has thickness 0.
            int thickness = yLength;
            if (yLength > xLength) {
                thickness = xLength;
            }

            newSegment.SetValues(x0Min, y0Min, x1Max, y1Max, thickness);
            return newSegment;
        }
    }
}
