/*
 * Times the same workloads at degrees of parallelism from 1 to 64, doubling at each step. It fills
 * an array of 100 million random integers and allocates a double array of the same length. It
 * first times a PLINQ Sum over that double array at each degree, then times Parallel.For loops
 * that write calculatedValue of each integer into it. One Stopwatch is restarted before each run,
 * and its elapsed milliseconds are printed after the run. The sums run before any value is
 * written, so they add up the array's initial zeros.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
namespace DegreeOfParallelism
{
    class Program
    {
        /// <summary>
        /// Returns an array of the given length filled with pseudo-random integers from one Random
        /// instance, so every value comes from a single sequence.
        /// </summary>
        private static int[] GenerateRandomArray(int size)
        {
            Random r = new Random();
            int[] array = new int[size];

            for (int i = 0; i < size; i++)
            {
                // Next(100) excludes its upper bound, so each element lies in 0..99.
                array[i] = r.Next(100);
            }
            return array;
        }
        /// <summary>
        /// Maps a value through nested trigonometric calls and returns 1 or 0, giving each
        /// Parallel.For iteration some CPU work to do.
        /// </summary>
        private static double calculatedValue(double value)
        {
            
            // The sine of the outer expression is squared and compared with 1. A sine never
            // exceeds 1 in magnitude, so its square is at most 1 and the ternary yields 1. For
            // value 0, v² is 0, so the inner sine is 0, the product is 0, and the result is 1.
            return Math.Sin(Math.Sin(value * value) * Math.Cos(value * value) / Math.PI) * Math.Sin(Math.Sin(value * value) * Math.Cos(value * value) / Math.PI) > 1? 0: 1; 
        }
        
        static void Main(string[] args)
        {
            // At this size the int array takes about 400 MB, and the double array below adds about
            // 800 MB.
            int numberOfElements = 100000000;
            int[] numbers = GenerateRandomArray(numberOfElements);
            
            
            //Запускаем паралелизм без распараллеливания
            //StopWatch   
            var stopWatch = new Stopwatch();
            
            // A new double array starts with every element 0.0, and nothing writes to it before
            // the Sum timings.
            var results = new double[numberOfElements];
            double sum = 0;
            
            //Restart 
            //Инициируем DegreeOfParallelism=1. Т.е. PLINQ будет использовать 1 ядро
            stopWatch.Restart();
            // WithDegreeOfParallelism caps how many tasks PLINQ uses for the query at once; it
            // throws for values below 1 or above 512.
            sum = results.AsParallel().WithDegreeOfParallelism(1).Sum();
            Console.WriteLine($"DegreeOfParallelism 1. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            //Инициируем DegreeOfParallelism=2. Т.е. PLINQ будет использовать 2 ядра
            stopWatch.Restart();
            sum = results.AsParallel().WithDegreeOfParallelism(2).Sum();
            Console.WriteLine($"DegreeOfParallelism 2. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            //Инициируем DegreeOfParallelism=4. Т.е. PLINQ будет использовать 4 ядра
            stopWatch.Restart();
            sum = results.AsParallel().WithDegreeOfParallelism(4).Sum();
            Console.WriteLine($"DegreeOfParallelism 4. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            //Инициируем DegreeOfParallelism=8. Т.е. PLINQ будет использовать 8 ядер
            stopWatch.Restart();
            sum = results.AsParallel().WithDegreeOfParallelism(8).Sum();
            Console.WriteLine($"DegreeOfParallelism 8. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            //Инициируем DegreeOfParallelism=16. Т.е. PLINQ будет использовать 16 ядер
            stopWatch.Restart();
            sum = results.AsParallel().WithDegreeOfParallelism(16).Sum();
            Console.WriteLine($"DegreeOfParallelism 16. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            //Инициируем DegreeOfParallelism=32. Т.е. PLINQ будет использовать 32 ядра
            stopWatch.Restart();
            sum = results.AsParallel().WithDegreeOfParallelism(32).Sum();
            Console.WriteLine($"DegreeOfParallelism 32. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            //Инициируем DegreeOfParallelism=64. Т.е. PLINQ будет использовать 64 ядра
            stopWatch.Restart();
            sum = results.AsParallel().WithDegreeOfParallelism(64).Sum();
            Console.WriteLine($"DegreeOfParallelism 64. Sum Calculated in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            
            //Double
            //Заполним массив значениями в параллельном режиме, с шагом DegreeOfParallelism 
            var parallelOptions = new ParallelOptions();
            // The same options object is reused: each block below changes this cap before starting
            // its own timed loop.
            parallelOptions.MaxDegreeOfParallelism = 1;
            
            
            stopWatch.Restart();
            // Each iteration writes only its own results[i] slot, so iterations share no element
            // and need no lock. numbers[i] is widened from int to double for the call.
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism = 1 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            // Every later loop recomputes and overwrites the same values, so the runs differ only
            // in the concurrency cap.
            parallelOptions.MaxDegreeOfParallelism = 2;
            stopWatch.Restart();
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism = 2 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");

            parallelOptions.MaxDegreeOfParallelism = 4;
            stopWatch.Restart();
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism = 4 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            parallelOptions.MaxDegreeOfParallelism = 8;
            stopWatch.Restart();
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism = 8 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            parallelOptions.MaxDegreeOfParallelism = 16;
            stopWatch.Restart();
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism = 16 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            parallelOptions.MaxDegreeOfParallelism = 32;
            stopWatch.Restart();
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism =  32 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");
            
            parallelOptions.MaxDegreeOfParallelism = 64;
            stopWatch.Restart();
            // 64 is the largest cap tried; MaxDegreeOfParallelism accepts any positive number, or
            // -1 for no limit.
            Parallel.For(0, numbers.Length, parallelOptions, (i) => { results[i] = calculatedValue(numbers[i]); });
            Console.WriteLine($"Parallelism =  64 rewrite calculated values to results array by parallel with for in: {stopWatch.Elapsed.TotalMilliseconds}");
        }
    }
}
