/*
 * Provides least-squares polynomial fitting. CalcCurveFittingCoefficient builds and solves the
 * normal equations for a degree-n polynomial through a set of (x, y) points. CalcMultinomialValue
 * evaluates the resulting coefficients at a given x.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

namespace MelviRix.LVDShortMath
{
    public class CustomArithmetic
    {
        /// <summary>
        /// data holds one point per row, with x in column 0 and y in column 1. The returned vector
        /// has n + 1 coefficients in ascending powers. Example: points (0,1), (1,3), (2,5) with n =
        /// 1 give A = [[3,3],[3,5]] and B = [9,13], which solves to 1 + 2x.
        /// </summary>
        public DenseVector CalcCurveFittingCoefficient(double[,] data, int n)
        {
            int dataSize = data.GetLength(0);
            // Powers up to 2n are needed because A[i, j] reads index i + j, with both i and j
            // running up to n.
            double[] summation_x = new double[1 + 2 * n];
            double[] summation_y = new double[1 + n];
            for (int i = 0; i < 1 + 2 * n; i++)
            {
                double temp = 0;
                for (int j = 0; j < dataSize; j++)
                {
                    temp += Math.Pow(data[j, 0], i);
                }
                summation_x[i] = temp;
            }
            for (int i = 0; i < 1 + n; i++)
            {
                double temp = 0;
                for (int j = 0; j < dataSize; j++)
                {
                    temp += data[j, 1] * Math.Pow(data[j, 0], i);
                }
                summation_y[i] = temp;
            }
            var A = new DenseMatrix(n + 1);
            var B = new DenseVector(n + 1);
            for (int i = 0; i < 1 + n; i++)
            {
                for (int j = 0; j < 1 + n; j++)
                {
                    A[i, j] = summation_x[i + j];
                }
            }
            for (int i = 0; i < n + 1; i++) B[i] = summation_y[i];
            /* A holds the coefficients of the n+1 normal equations for the unknowns a[0..n]:
             * A[i, j] = sum(xi^(i+j)), i, j = 0..n
             * B = [sum(yi), sum(xi * yi), sum(xi^2 * yi), ..., sum(xi^n * yi)]
             */
            var c = (DenseVector)A.LU().Solve(B);
            return c;
        }
        /// <summary>
        /// Sums coefficient[i] × X^i for i from 0 to degree; degree must not exceed the vector
        /// length minus one.
        /// </summary>
        public double CalcMultinomialValue(double X, DenseVector Multinomialcoefficient, int degree)
        {
            double value = 0;
            for (int i = 0; i < degree + 1; i++)
            {
                value += Multinomialcoefficient[i] * Math.Pow(X, i);
            }
            return value;

        }
    }
}
