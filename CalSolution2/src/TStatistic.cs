using System;
using System.Linq;

namespace CalSolution2
{
    public class TooFewSamplesException : Exception
    {
        public TooFewSamplesException() : base("Too few samples")
        {
        }
    }

    /// <summary>
    /// The last maxSamples values of one measurand, and their statistics over the last cnt of
    /// them. A statistic over fewer samples than asked is still given, but reported as false.
    /// </summary>
    public class TStatistic
    {
        readonly double[] ring;
        int next;
        int count;

        public TStatistic(int maxSamples)
        {
            ring = new double[maxSamples];
        }

        public void PushSample(double value)
        {
            ring[next] = value;
            next = (next + 1) % ring.Length;
            count = Math.Min(count + 1, ring.Length);
        }

        public void Clr()
        {
            next = 0;
            count = 0;
        }

        /// <summary>
        /// The number of samples a statistic over cnt samples uses, and as observation time the
        /// same number (one sample each second); 0 when fewer than minCnt are there.
        /// </summary>
        public int GetSampleCountForCalc(int cnt, int minCnt, out int obsTime)
        {
            obsTime = Math.Min(Math.Max(cnt, 0), count);
            return obsTime >= minCnt ? obsTime : 0;
        }

        public double LatestVal()
        {
            if (count == 0)
                throw new TooFewSamplesException();
            return ring[(next - 1 + ring.Length) % ring.Length];
        }

        public bool Min(int cnt, out double value)
        {
            return Calc(cnt, 1, s => s.Min(), out value);
        }

        public bool Max(int cnt, out double value)
        {
            return Calc(cnt, 1, s => s.Max(), out value);
        }

        public bool Average(int cnt, out double value)
        {
            return Calc(cnt, 1, s => s.Average(), out value);
        }

        /// <summary>
        /// The sample standard deviation; it needs two samples.
        /// </summary>
        public bool StandardDeviation(int cnt, out double value)
        {
            return Calc(cnt, 2, s =>
            {
                double aver = s.Average();
                return Math.Sqrt(s.Sum(x => (x - aver) * (x - aver)) / (s.Length - 1));
            }, out value);
        }

        bool Calc(int cnt, int minCnt, Func<double[], double> calc, out double value)
        {
            int n = GetSampleCountForCalc(cnt, minCnt, out _);
            value = n > 0 ? calc(Enumerable.Range(1, n).Select(i => ring[(next - i + ring.Length) % ring.Length]).ToArray()) : 0;
            return n > 0 && n >= cnt;
        }
    }
}
