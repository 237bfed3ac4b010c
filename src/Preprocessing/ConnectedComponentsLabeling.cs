/*
 * Labels 4-connected regions of false pixels in a row-major boolean image and turns the labels
 * into bounding boxes. GetConnectedComponents uses the two-pass method: provisional labels with
 * recorded equivalences, a graph walk in visitNeighbours that assigns consecutive final labels,
 * and a relabeling pass. It stores the number of components in componentCount, which
 * GetComponentBoundingBoxes reads, so boxes must be requested after labeling the same image and
 * before labeling another. The remaining methods merge, size-filter and blank rectangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScannedDocumentsPostProcessor.Preprocessing
{
    class ConnectedComponentsLabeling
    {
        /// <summary>
        /// Set by the most recent GetConnectedComponents call, including the one made inside
        /// GetComponentBoundingBoxesOfOverlappingBoxes.
        /// </summary>
        private int componentCount;

        public ConnectedComponentsLabeling()
        {
        }

        /// <summary>
        /// Returns an array as long as input, where background is 0 and components are labeled 1 to
        /// componentCount in the row-major order of their first pixel.
        /// </summary>
        public int[] GetConnectedComponents(bool[] input, int width, int height)
        {
            // equivalences[L - 1] holds the labels touching provisional label L; links go both
            // ways so a walk can reach a whole group from any member.
            List<HashSet<int>> equivalences = new List<HashSet<int>>();
            int[] labels = new int[input.Length];
            int labelCount = 0;
            int index = 0;
            int topIndex = 0;
            int topLabel = 0;
            int leftLabel = 0;
            int currentLabel = 0;

            //first pass: provisional labels and their equivalences
            for (int y = 0; y < height; y++)
            {
                // Reset at each row start so a pixel never joins the last pixel of the previous
                // row.
                leftLabel = 0;
                for (int x = 0; x < width; x++)
                {
                    topLabel = 0;
                    currentLabel = 0;
                    index = x + width * y;
                    if (!input[index])
                    {
                        topIndex = x + width * (y - 1);
                        // The y > 0 test runs first, so the negative index computed on the top row
                        // is never read.
                        if (y > 0 && labels[topIndex] > 0)
                        {
                            topLabel = labels[topIndex];
                        }

                        // Neither top nor left is foreground: a new provisional label starts with
                        // an empty link set.
                        if (topLabel == 0 && leftLabel == 0)
                        {
                            labelCount++;
                            equivalences.Add(new HashSet<int>());
                            labels[index] = labelCount;
                            currentLabel = labelCount;
                        }
                        else
                        {
                            if (topLabel > 0 && leftLabel > 0)
                            {
                                // Example: top label 3 and left label 5 give 3, and 3 and 5 are
                                // linked to each other.
                                currentLabel = Math.Min(topLabel, leftLabel);
                            }
                            else if (topLabel == 0)
                            {
                                currentLabel = leftLabel;
                            }
                            else
                            {
                                currentLabel = topLabel;
                            }
                            labels[index] = currentLabel;

                            if (topLabel > 0)
                            {
                                equivalences[currentLabel - 1].Add(topLabel);
                                equivalences[topLabel - 1].Add(currentLabel);
                            }
                            if (leftLabel > 0)
                            {
                                equivalences[currentLabel - 1].Add(leftLabel);
                                equivalences[leftLabel - 1].Add(currentLabel);
                            }
                        }
                    }
                    else
                    {
                        labels[index] = 0;
                    }
                    // Background pixels leave currentLabel at 0, which clears left for the next
                    // pixel.
                    leftLabel = currentLabel;
                }
            }

            //resolve equivalences to consecutive final labels
            int[] equivalence = new int[labelCount + 1];
            // equivalence maps provisional to final labels, with index 0 unused and 0 meaning not
            // yet assigned; labels reached by an earlier walk already hold a value and are
            // skipped, so each linked group receives one final label.
            int nextLabel = 1;
            for (int label = 1; label <= labelCount; label++)
            {
                if (equivalence[label] == 0)
                {
                    equivalence[label] = nextLabel;
                    nextLabel++;
                    visitNeighbours(equivalences, label, equivalence);
                }
            }

            //second pass: apply final labels
            int provisional = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    provisional = labels[x + width * y];
                    if (provisional > 0)
                    {
                        labels[x + width * y] = equivalence[provisional];
                    }
                }
            }

            // nextLabel ends one past the last final label used.
            componentCount = nextLabel - 1;
            return labels;
        }

        /// <summary>
        /// Box i gets LabelIndex i + 1, and each pixel with label L widens boxes[L - 1], so labels
        /// in input must not exceed componentCount. Extents are inclusive pixel coordinates.
        /// </summary>
        public ComponentBoundingBox[] GetComponentBoundingBoxes(int[] input, int width, int height)
        {
            int label = 0;
            ComponentBoundingBox[] boxes = new ComponentBoundingBox[componentCount];
            ComponentBoundingBox box;

            for (int i = 0; i < componentCount; i++)
            {
                boxes[i] = new ComponentBoundingBox();
                boxes[i].LabelIndex = i + 1;
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    label = input[x + y * width];
                    if (label > 0)
                    {
                        box = boxes[label - 1];
                        if (box.MinX > x)
                        {
                            box.MinX = x;
                        }
                        if (box.MinY > y)
                        {
                            box.MinY = y;
                        }
                        if (box.MaxX < x)
                        {
                            box.MaxX = x;
                        }
                        if (box.MaxY < y)
                        {
                            box.MaxY = y;
                        }
                    }
                }
            }

            return boxes;
        }

        /// <summary>
        /// Starts from an all-background canvas and paints each box's inclusive rectangle as
        /// foreground, so boxes that overlap or lie directly next to each other horizontally or
        /// vertically form one component whose box encloses them. Example: boxes spanning x 0 to 4
        /// and x 3 to 8 on the same rows merge into one spanning x 0 to 8.
        /// </summary>
        public ComponentBoundingBox[] GetComponentBoundingBoxesOfOverlappingBoxes(ComponentBoundingBox[] boxes, int width, int height)
        {
            bool[] filled = new bool[width * height];
            for (int i = 0; i < filled.Length; i++)
            {
                filled[i] = true;
            }

            for (int i = 0; i < boxes.Length; i++)
            {
                for (int x = boxes[i].MinX; x <= boxes[i].MaxX; x++)
                {
                    for (int y = boxes[i].MinY; y <= boxes[i].MaxY; y++)
                    {
                        filled[x + y * width] = false;
                    }
                }
            }

            return GetComponentBoundingBoxes(GetConnectedComponents(filled, width, height), width, height);
        }

        /// <summary>
        /// Returns a copy of input with each box's inclusive rectangle set to background; input
        /// itself is left unchanged.
        /// </summary>
        public bool[] RemoveBoundingBoxesFromImage(ComponentBoundingBox[] boxes, bool[] input, int width, int height)
        {
            bool[] result = new bool[input.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = input[i];
            }

            for (int i = 0; i < boxes.Length; i++)
            {
                for (int x = boxes[i].MinX; x <= boxes[i].MaxX; x++)
                {
                    for (int y = boxes[i].MinY; y <= boxes[i].MaxY; y++)
                    {
                        result[x + y * width] = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives the same result as RemoveBoundingBoxesFromImage: a copy with every box rectangle
        /// set to background.
        /// </summary>
        public bool[] CutBoxesFrom(ComponentBoundingBox[] boxes, bool[] input, int width, int height)
        {
            ComponentBoundingBox box;
            bool[] result = new bool[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                result[i] = input[i];
            }

            for (int i = 0; i < boxes.Length; i++)
            {
                box = boxes[i];
                for (int x = box.MinX; x <= box.MaxX; x++)
                {
                    for (int y = box.MinY; y <= box.MaxY; y++)
                    {
                        result[x + y * width] = true;
                    }
                }
            }

            return result;
        }

        public ComponentBoundingBox[] GetOnlyImageBoxesBySize(ComponentBoundingBox[] input, int height, double heightInches)
        {
            // Minimum size in pixels, the character size limit scaled by pixels per inch. Example:
            // 2200 pixels over 11 inches with a limit of 0.5 gives 100, so a box must be at least
            // 100 by 100.
            int minimumHeight = (int)Math.Round(Settings.MaxPhysicalCharacterDimension / heightInches * height);
            int minimumWidth = minimumHeight;
            List<ComponentBoundingBox> imageBoxes = new List<ComponentBoundingBox>();

            for (int i = 0; i < input.Length; i++)
            {
                if (input[i].Height >= minimumHeight && input[i].Width >= minimumWidth)
                {
                    imageBoxes.Add(input[i]);
                }
            }

            return imageBoxes.ToArray();
        }

        /// <summary>
        /// Depth-first walk from label k over the link graph, giving every reachable label the
        /// final value already stored for k. The start label is expanded although it already holds
        /// that value; other labels are entered only while unassigned or holding a larger value, so
        /// labels already set to the target are not expanded again and the walk ends.
        /// </summary>
        private void visitNeighbours(List<HashSet<int>> linked, int k, int[] equivalence)
        {
            int current = k;
            Stack<int> stack = new Stack<int>();
            HashSet<int> neighbours = new HashSet<int>();
            stack.Push(current);
            int target = equivalence[current];
            bool first = true;

            while (stack.Count > 0)
            {
                current = stack.Pop();
                if (equivalence[current] > target || equivalence[current] == 0 || first)
                {
                    first = false;
                    equivalence[current] = target;
                    neighbours = linked[current - 1];
                    foreach (int neighbour in neighbours)
                    {
                        stack.Push(neighbour);
                    }
                }
            }
        }
    }
}
