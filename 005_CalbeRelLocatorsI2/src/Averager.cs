using System.Linq;

namespace CalbeRel.Locators.I2
{
    /// <summary>Simulates an old-style window filter</summary>
    public class Averager
    {
        /// <summary>Constructs a simple Averager.</summary>
        /// <param name="size">Window is the last N (size) samples.</param>
        public Averager(int size)
        {
            // Sizes below 1 become 1, so the arrays are never empty and Average never throws.
            windowSize = limitSize(size);
            samples = new double[windowSize];
            temp = new double[windowSize];
        }

        /// <summary>Window ensures samples are >0</summary>
        public int limitSize(int size)
        {
            if (size < 1) return (1);
            return (size);
        }

        /// <summary>Injects latest sample into windowed set.</summary>
        /// <param name="value">double in natural dimension</param>
        public void setSample(double value)
        {
            //  push samples left
            for (int i = 1; i < windowSize; i++)
            {
                // Shifting left drops the oldest sample at index 0 and frees the last slot for the
                // newest one.
                samples[i-1] = samples[i];
            }
            //  append/replace latest
            samples[windowSize - 1] = value;
        }

        /// <summary>Returns the average of the last N samples.</summary>
        public double getAverage()
        {
            double average;
            // Unfilled slots still hold 0.0, so until the window is full the average is pulled
            // low; with size 4 and one sample of 8, it returns 2.
            average = samples.Average();
            return(average);
        }

        /* Private Data */

        private double[] samples;
        private int windowSize;
        private double[] temp;      // working memory
    }
}
