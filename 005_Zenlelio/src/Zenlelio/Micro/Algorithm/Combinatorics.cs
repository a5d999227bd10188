/*
 * Counts and lists combinatorial selections. The counting functions are built on factorial-style
 * products and a multiplicative binomial coefficient, all accumulated in double and rounded to
 * long. The list helpers drain the matching enumerable classes into a List. Because each Current
 * read returns a new array, the list entries do not share storage.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Algorithm
{
    public class Combinatorics
    {        
        public static long Factorial(int x)
        {
            // Factorial: http://en.wikipedia.org/wiki/Factorial

            if (x < 0)
	        {
		        throw new ArithmeticException("Factorial requires that x is not negative");
	        }
            else if (x == 0)
            {
                return 1;
            }

            // The product starts at 1, so x = 1 skips the loop and returns 1; x = 5 gives 2*3*4*5
            // = 120.
            double result = 1.0;
            for (double i = 2.0; i <= x; i++)
            {
                result *= i;
            }

            // Convert double to long
            // + 0.5 prevents floating point errors
            return (long)(result + 0.5);
        }

        // Source: http://functions.wolfram.com/GammaBetaErf/Pochhammer2/02/01/02/0001/
        public static long FallingFactorial(int x, int n)
        {
            // Falling factorial: http://en.wikipedia.org/wiki/Falling_factorial

            if (n < 0)
	        {
		        throw new ArithmeticException("FallingFactorial requires that n is not negative");
	        }
            else if (n == 0)
            {
                return 1;
            }

            double result = 1.0;
            // Multiplies n descending factors starting at x: x = 5, n = 2 gives 5*4 = 20. When n
            // exceeds a nonnegative x, a zero factor makes the result 0.
            for (double i = x; i > x - n; i--)
            {
                result *= i;
            }

            // Convert double to long
            // + 0.5 prevents floating point errors
            return (long)(result + 0.5);
        }

        public static long RisingFactorial(int x, int n)
        {
            // Rising factorial: http://en.wikipedia.org/wiki/Rising_factorial

            if (n < 0)
	        {
		        throw new ArithmeticException("RisingFactorial requires that n is not negative");
	        }
            else if (n == 0)
            {
                return 1;
            }

            double result = 1.0;
            // Multiplies n ascending factors starting at x: x = 3, n = 2 gives 3*4 = 12.
            for (double i = x; i < x + n; i++)
            {
                result *= i;
            }

            // Convert double to long
            // + 0.5 prevents floating point errors
            return (long)(result + 0.5);
     }

        public static long BinomialCoefficient(int n, int k)
        {
            // Source: http://en.wikipedia.org/wiki/Binomial_coefficient#Multiplicative_formula

            // This algorithm is not simple, and error prone. 
            // Think twice before changing anything here.

            if (k > n)
            {
                // There is no way to choose more items than are available.
                return 0;
            }
            if (n == 0)
            {
                // Reached only when k is zero or below.
                return 1;
            }

            // The symmetry C(n, k) = C(n, n - k) keeps the loop to at most n / 2 steps.
            if (2 * k > n)
            {
                k = n - k;
            }
            if (k == 0)
            {
                return 1;
            }

            // The first factor n / 1 is taken directly. Each step multiplies by (n + 1 - i) / i,
            // which keeps the running value equal to C(n, i). For n = 5, k = 3: k becomes 2,
            // result starts at 5, then 5 * 4 / 2 = 10.
            double result = n;

            for (double i = 2.0; i <= k; i++)
            {
                result *= (n + 1.0 - i) / i;
            }

            // Convert double to long
            // + 0.5 prevents floating point errors
            return (long)(result + 0.5);
        }

        public static long NumberOfCombinationsWithRepetition(int n, int k)
        {
            // Source: http://en.wikipedia.org/wiki/Combination#Number_of_combinations_with_repetition

            if (n == 0 && k == 0) 
            {
                // Choosing nothing from nothing counts as one empty selection. The general formula
                // would ask for C(-1, 0), which BinomialCoefficient returns as 0.
                return 1;
            }

            // Stars and bars: n = 3, k = 2 gives C(4, 2) = 6. With n = 0 and k > 0 the lower
            // argument exceeds the upper one, so the count is 0.
            return Combinatorics.BinomialCoefficient(n + k - 1, k);            
        }

        public static long NumberOfCombinationsWithoutRepetition(int n, int k)
        {
            // Source: http://en.wikipedia.org/wiki/Combination#Number_of_k-combinations

            return Combinatorics.BinomialCoefficient(n, k);
        }

        public static long NumberOfVariationsWithRepetition(int n, int k)
        {
            if (n == 0 && k == 0)
            {
                return 1;
            }

            // n = 3, k = 2 gives 9.
            double result = Math.Pow(n, k);

            // Convert double to long
            // + 0.5 prevents floating point errors
            return (long)(result + 0.5);
        }

        /// <summary>
        /// Ordered selections without repeats equal the falling factorial: n = 5, k = 2 gives 20,
        /// and k &gt; n gives 0.
        /// </summary>
        public static long NumberOfVariationsWithoutRepetition(int n, int k)
        {
            // Source: http://en.wikipedia.org/wiki/Permutation#Permutations_of_a_set

            return Combinatorics.FallingFactorial(n, k);
        }

        /// <summary>
        /// Product of the set lengths; an empty list of sets gives 1, and any empty set makes the
        /// product 0.
        /// </summary>
        public static long MagnitudeOfCrossProduct<T>(T[][] sets)
        {
            long magnitude = 1;
            for (int i = 0; i < sets.Length; i++)
            {
                magnitude *= sets[i].Length;
            }
            return magnitude;
        }

        /// <summary>
        /// Drains the enumerable into a list; a k below zero throws from the enumerable's
        /// constructor.
        /// </summary>
        public static List<T[]> CombinationsWithRepetition<T>(
                T[] elements, int k)
        {
            List<T[]> list = new List<T[]>();
            var c = new CombinationsWithRepetition<T>(elements, k);
            foreach (var v in c)
            {
                list.Add(v);
            }
            return list;
        }

        public static List<T[]> CombinationsWithoutRepetition<T>(
                T[] elements, int k)
        {
            List<T[]> list = new List<T[]>();
            var c = new CombinationsWithoutRepetition<T>(elements, k);
            foreach (var v in c)
            {
                list.Add(v);
            }
            return list;
        }

        public static List<T[]> VariationsWithRepetition<T>(
                T[] elements, int k)
        {
            List<T[]> list = new List<T[]>();
            var v = new VariationsWithRepetition<T>(elements, k);
            foreach (var x in v)
            {
                list.Add(x);
            }
            return list;
        }

        public static List<T[]> VariationsWithoutRepetition<T>(
                T[] elements, int k)
        {
            List<T[]> list = new List<T[]>();
            var v = new VariationsWithoutRepetition<T>(elements, k);
            foreach (var x in v)
            {
                list.Add(x);
            }
            return list;
        }

        /// <summary>
        /// Throws when sets is empty or contains an empty set, because the CrossProduct constructor
        /// rejects both.
        /// </summary>
        public static List<T[]> CrossProduct<T>(T[][] sets)
        {
            List<T[]> list = new List<T[]>();
            var v = new CrossProduct<T>(sets);
            foreach (var x in v)
            {
                list.Add(x);
            }
            return list;
        }
    }
}
