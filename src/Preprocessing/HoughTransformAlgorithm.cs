using System;

namespace ScannedDocumentsPostProcessor.Preprocessing
{
    /// <summary>
    /// Measures the rotation of a page of text with a Hough transform: every foreground pixel that
    /// lies on the bottom edge of a stroke votes, for each angle tried, for the line of that angle
    /// through it. At the page's rotation the text baselines gather their votes into few, high
    /// peaks.
    /// </summary>
    class HoughTransformAlgorithm
    {
        private double[] _thetas;
        private double[] _sines;
        private double[] _cosines;

        /// <summary>
        /// _accumulator[k][d + _offset] counts the votes for the line at angle _thetas[k] whose
        /// distance from the origin is d.
        /// </summary>
        private int[][] _accumulator;
        private int _offset;

        /// <param name="maxTheta">Largest angle tried, in degrees either way from level</param>
        /// <param name="rangeTheta">Number of angles tried, evenly spread over that range</param>
        public HoughTransformAlgorithm(int width, int height, double maxTheta, int rangeTheta)
        {
            _thetas = new double[rangeTheta];
            _sines = new double[rangeTheta];
            _cosines = new double[rangeTheta];
            _accumulator = new int[rangeTheta][];
            // A line's distance lies between -width and width + height.
            _offset = width;
            for (int k = 0; k < rangeTheta; k++)
            {
                double degrees = rangeTheta > 1 ? -maxTheta + 2 * maxTheta * k / (rangeTheta - 1) : 0;
                _thetas[k] = degrees * Math.PI / 180;
                _sines[k] = Math.Sin(_thetas[k]);
                _cosines[k] = Math.Cos(_thetas[k]);
                _accumulator[k] = new int[2 * width + height + 1];
            }
        }

        /// <summary>
        /// Casts the votes of the foreground (false) pixels of image whose lower neighbour is
        /// background.
        /// </summary>
        public void Initialize(bool[] image, int width, int height)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = x + y * width;
                    if (image[index] || (y + 1 < height && !image[index + width]))
                    {
                        continue;
                    }
                    for (int k = 0; k < _thetas.Length; k++)
                    {
                        // A level line turned by theta (as BitmapHelper.RotateImage turns it) keeps
                        // y cos(theta) - x sin(theta) constant along its length.
                        int distance = (int)Math.Round(y * _cosines[k] - x * _sines[k]);
                        _accumulator[k][distance + _offset]++;
                    }
                }
            }
        }

        /// <summary>
        /// The angle, in radians, whose accumulator has the strongest peaks, measured as the sum of
        /// its squared counts; BitmapHelper.RotateImage by its negative levels the page. On a tie,
        /// as on an empty page, the angle nearest level wins.
        /// </summary>
        public double calculateRotationOfDocument()
        {
            int best = _thetas.Length / 2;
            long bestScore = score(best);
            for (int k = 0; k < _thetas.Length; k++)
            {
                long current = score(k);
                if (current > bestScore || (current == bestScore && Math.Abs(_thetas[k]) < Math.Abs(_thetas[best])))
                {
                    best = k;
                    bestScore = current;
                }
            }
            return _thetas[best];
        }

        private long score(int k)
        {
            long sum = 0;
            foreach (int votes in _accumulator[k])
            {
                sum += (long)votes * votes;
            }
            return sum;
        }
    }
}
