/*
 * Turns a flat block of pixel values into a normalized frequency response and estimates per-row
 * edge positions. Calculate_MTF reshapes the input through Calculate_ESF, takes neighbour
 * differences along each row, averages columns over the rows, and runs the result through a
 * recursive FFT built on the nested Complex type. CalculatePosMax works separately on an already
 * reshaped grid. All grid sizes come from IdInlineProcessing.
 */
using System;
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public class MtfCalculations
    {
        /// <summary>
        /// These hold the latest Calculate_MTF results, are shared by every caller and are replaced
        /// on each call.
        /// </summary>
        private static double[] _lsfVector;
        private static double[] _mtfVector;

        /// <summary>
        /// Element (i, j) comes from index j + i * RoiWidth; with RoiWidth 4, (1, 2) reads index 6.
        /// The input needs at least RoiHeight * RoiWidth values or indexing throws.
        /// </summary>
        static public double[,] Calculate_ESF(int[] inputData)
        {
            double[,] esfArray = new double[IdInlineProcessing.RoiHeight, IdInlineProcessing.RoiWidth];
            for (int i = 0; i < IdInlineProcessing.RoiHeight; i++)
            {
                for (int j = 0; j < IdInlineProcessing.RoiWidth; j++)
                {
                    esfArray[i, j] = inputData[j + i * IdInlineProcessing.RoiWidth];
                }
            }
            return esfArray;
        }

        public static double[] Calculate_MTF(int[] inputData)
        {
            double[,] esfArray = Calculate_ESF(inputData);
            double[,] lsfArray = new double[IdInlineProcessing.RoiHeight, IdInlineProcessing.RoiWidth];

            for (int i = 0; i < IdInlineProcessing.RoiHeight; i++)
            {
                // The last column has no right neighbour and stays 0; row values 2, 5, 9 give 3,
                // 4, 0.
                for (int j = 0; j < IdInlineProcessing.RoiWidth - 1; j++)
                {
                    lsfArray[i, j] = (esfArray[i, (j + 1)]) - (esfArray[i, j]);
                }
            }

            // Create a column vector from the LSF file by averaging the individual LSFs into a single average vector
            _lsfVector = AverageVector(lsfArray);

            _mtfVector = FftConversion(_lsfVector);

            return _mtfVector;
        }

        /// <summary>
        /// For each row, finds the steepest rise and refines it from 20 differences on each side,
        /// returning one position per row.
        /// </summary>
        public static double[] CalculatePosMax(double[,] inputData)
        {
            double[,] lsfArray = new double[IdInlineProcessing.RoiHeight, IdInlineProcessing.RoiWidth];

            for (int i = 0; i < IdInlineProcessing.RoiHeight; i++)
            {
                for (int j = 0; j < IdInlineProcessing.RoiWidth - 1; j++)
                {
                    lsfArray[i, j] = (inputData[i, (j + 1)]) - (inputData[i, j]);
                }
            }

            double[] positionArray = new double[IdInlineProcessing.RoiHeight];

            try
            {
                for (int i = 0; i < IdInlineProcessing.RoiHeight; i++)
                {
                    int index = 1;
                    for (int j = 0; j < IdInlineProcessing.RoiWidth - 1; j++)
                    {
                        // The equality test makes the last of equal maxima win, and index ends one
                        // past its column: differences 1, 4, 2 give index 2.
                        if ((lsfArray[i, (index - 1)] < lsfArray[i, j]) || (lsfArray[i, (index - 1)] == lsfArray[i, j]))
                        {
                            index = j + 1;
                        }
                    }

                    // Clamping to [20, RoiWidth - 20] keeps both 20-sample windows inside the row.
                    if (index > (IdInlineProcessing.RoiWidth - 20))
                    {
                        index = IdInlineProcessing.RoiWidth - 20;
                    }
                    if (index < 20)
                    {
                        index = 20;
                    }

                    int maxSamples = 6;
                    double sumBefore = 0;
                    for (int j = index - 20; j < index; j++)
                    {
                        sumBefore += lsfArray[i, j];
                    }
                    // Both sums share this divisor, so it cancels in the ratio: window sums 18 and
                    // 6 give 3 and 1, and position = index - (3 - 1) / (3 + 1) = index - 0.5.
                    sumBefore = sumBefore / maxSamples;

                    double sumAfter = 0;
                    for (int j = index; j < index + 20; j++)
                    {
                        sumAfter += lsfArray[i, j];
                    }
                    sumAfter = sumAfter / maxSamples;

                    double position = index - ((sumBefore - sumAfter) / (sumBefore + sumAfter));
                    // If the sums cancel to zero the ratio is NaN or infinite, and the unrefined
                    // index is kept.
                    if ((!double.IsInfinity(position)) && (!double.IsNaN(position)))
                    {
                        positionArray[i] = position;
                    }
                    else
                    {
                        positionArray[i] = index;
                    }
                }
            }
            catch (Exception ex)
            {
                // The array is still returned, with rows not yet reached left at 0.
                RLog.Error(ex, "Error in MTF calculation.");
            }

            return positionArray;
        }

        /// <summary>
        /// Averages each of the first SampleSize columns over all RoiHeight rows, so inputArray
        /// needs at least SampleSize columns.
        /// </summary>
        public static double[] AverageVector(double[,] inputArray)
        {
            double[] vector = new double[IdInlineProcessing.SampleSize];
            for (int j = 0; j < IdInlineProcessing.SampleSize; j++)
            {
                double sum = 0;
                for (int i = 0; i < IdInlineProcessing.RoiHeight; i++)
                {
                    sum += inputArray[i, j];
                }
                sum = sum / IdInlineProcessing.RoiHeight;
                vector[j] = sum;
            }
            return vector;
        }

        /// <summary>
        /// Returns magnitudes of the first half of the spectrum divided by the zero-frequency
        /// magnitude. Input 1, 1, 0, 0 has spectrum 2, 1 - i, 0, 1 + i, giving 1, 0.707.
        /// </summary>
        public static double[] FftConversion(double[] vector)
        {
            var length = vector.Length;
            Complex[] input = new Complex[length];
            int numberOfFrequencies = vector.Length / 2;
            Complex[] output = new Complex[length];
            double[] fftOutput = new double[numberOfFrequencies];
            double maxValue;

            for (var i = 0; i < length; i++)
            {
                input[i] = new Complex(vector[i], 0);
            }

            output = Fft(input);

            for (var i = 0; i < numberOfFrequencies; i++)
            {
                // A zero-frequency magnitude of 0 turns every entry into NaN or infinity.
                fftOutput[i] = output[i].Abs() / output[0].Abs();
            }

            maxValue = fftOutput[0];
            for (var i = 0; i < numberOfFrequencies; i++)
            {
                fftOutput[i] = fftOutput[i] / maxValue;
            }

            return fftOutput;
        }

        /// <summary>
        /// Splits x into even and odd indices, transforms each half recursively and joins them with
        /// the twiddle wk = e^(-2πik/N). For x = a, b the halves are a and b, wk = 1, so y = a + b,
        /// a - b. Exact halving at every level needs a power-of-two length.
        /// </summary>
        public static Complex[] Fft(Complex[] x)
        {
            var length = x.Length;
            Complex[] y = new Complex[length];

            // base case
            if (length == 1)
            {
                y[0] = x[0];
                return y;
            }

            // radix 2 Cooley-Tukey FFT
            if (length % 2 != 0)
            {
                Console.WriteLine("error");
            }

            Complex[] even = new Complex[length / 2];
            for (int k = 0; k < length / 2; k++)
            {
                even[k] = x[2 * k];
            }
            Complex[] evenFftVector = Fft(even);

            Complex[] odd = new Complex[length / 2];
            for (int k = 0; k < length / 2; k++)
            {
                odd[k] = x[2 * k + 1];
            }
            Complex[] oddFftVector = Fft(odd);

            for (int k = 0; k < length / 2; k++)
            {
                double kth = -2 * k * Math.PI / length;
                Complex wk = new Complex(Math.Cos(kth), Math.Sin(kth));  // Euler function
                y[k] = evenFftVector[k].Plus(wk.Times(oddFftVector[k]));
                // The twiddle for k + N/2 is the negative of wk, so the same product is added for
                // the lower half and subtracted for the upper.
                y[k + length / 2] = evenFftVector[k].Minus(wk.Times(oddFftVector[k]));
            }
            return y;
        }

        /// <summary>
        /// Immutable: every operation returns a new instance.
        /// </summary>
        public class Complex
        {
            private readonly double _realPart;
            private readonly double _imaginaryPart;

            public Complex(double real, double imag)
            {
                _realPart = real;
                _imaginaryPart = imag;
            }

            public string ToString()
            {
                return _realPart + " + " + _imaginaryPart + "i";
            }

            public Complex Plus(Complex b)
            {
                Complex a = this;             // invoking object
                double real = a._realPart + b._realPart;
                double imag = a._imaginaryPart + b._imaginaryPart;
                return new Complex(real, imag);
            }

            public Complex Minus(Complex b)
            {
                Complex a = this;
                double real = a._realPart - b._realPart;
                double imag = a._imaginaryPart - b._imaginaryPart;
                return new Complex(real, imag);
            }

            public Complex Times(Complex b)
            {
                Complex a = this;
                // (a + bi)(c + di) = (ac - bd) + (ad + bc)i; (1 + 2i)(3 + 4i) = -5 + 10i.
                double real = a._realPart * b._realPart - a._imaginaryPart * b._imaginaryPart;
                double imag = a._realPart * b._imaginaryPart + a._imaginaryPart * b._realPart;
                return new Complex(real, imag);
            }

            public double Abs()
            {
                return Math.Sqrt(_realPart * _realPart + _imaginaryPart * _imaginaryPart);
            }
        }
    }
}
