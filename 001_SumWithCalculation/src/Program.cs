/*
 * Times several ways of summing a per-element calculation over 40 million random integers,
 * printing the elapsed milliseconds and the resulting sum for each. Main builds the array once.
 * For each approach it resets the shared sum and restarts one Stopwatch. The approaches are a
 * sequential loop, Parallel.ForEach and Parallel.For with and without locks or per-worker
 * subtotals, LINQ and PLINQ sums, and manually partitioned tasks. Red console lines mark the
 * variants the messages label unsafe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace SumWithCalculation
{
    internal class Program
    {
        /// <summary>
        /// Fills an array of the given size with values from Random.Next(100), so each element lies
        /// between 0 and 99 inclusive.
        /// </summary>
        private static int[] GenerateRandomArray(int size) 
        {
            Random random = new Random();
            int[] randomNumbers = new int[size];
            for (int i = 0; i < size; i++)
            {
                randomNumbers[i] = random.Next(100); 
            }

            return randomNumbers;
        }

        /// <summary>
        /// Squares the input, takes the sine times the cosine of that square divided by π, and
        /// multiplies the sine of the result by itself. Because the conditional operator binds
        /// last, the whole product is compared with 1, so the method returns 0 or 1 and never the
        /// product itself.
        /// </summary>
        private static double calculatedValue(double value)
        {
            return Math.Sin(
                Math.Sin(value * value)
                * Math.Cos(value * value)
                / Math.PI
                )
                * Math.Sin(Math.Sin(value * value)
                * Math.Cos(value * value) / Math.PI) > 1 ? 0 : 1;
        }

        static void Main(string[] args) 
        {
            Console.ForegroundColor = ConsoleColor.White;

            int arraySize = 40000000;
            int[] numbers = GenerateRandomArray(arraySize);

            double sum = 0;
            Stopwatch stopwatch = new Stopwatch();

            // The stopwatch keeps running, so each ElapsedMilliseconds read covers the time up to
            // that message, and Restart zeroes it before the next variant.
            stopwatch.Start();
            foreach (var number in numbers)
            {
                sum += calculatedValue(number);
            }
            Console.WriteLine($"One thread foreach in: \t\t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");

            sum = 0;
            stopwatch.Restart();
            Parallel.ForEach(numbers, (number) => sum += calculatedValue(number));
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"Unsafe Parallel.Foreach in: \t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");
            Console.ForegroundColor = ConsoleColor.White;

            sum = 0;
            stopwatch.Restart();
            Parallel.ForEach(numbers, (number) =>
            {
                // Both the calculation and the addition run inside the lock, so loop bodies
                // execute one at a time on whichever threads pick them up.
                lock (stopwatch)
                {
                    sum += calculatedValue(number);
                }
            });
            Console.WriteLine($"Parallel.Foreach with lock in: \t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");

            sum = 0;
            stopwatch.Restart();
            Parallel.For(0, numbers.Length, (i) => sum += calculatedValue(numbers[i]));
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"Unsafe Parallel.For in: \t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");
            Console.ForegroundColor = ConsoleColor.White;

            sum = 0;
            stopwatch.Restart();
            Parallel.For(0, numbers.Length, (i) =>
            {
                lock (stopwatch)
                {
                    sum += calculatedValue(numbers[i]);
                }
            });
            Console.WriteLine($"Parallel.For with lock in: \t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");

            sum = 0;
            stopwatch.Restart();
            sum = numbers.Sum(number => calculatedValue(number));
            Console.WriteLine($"Simple one thread Linq in: \t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");

            sum = 0;
            stopwatch.Restart();
            // PLINQ splits the array across threads and combines the partial sums itself, so the
            // delegate writes no shared variable.
            sum = numbers.AsParallel().Sum(number => calculatedValue(number));
            Console.WriteLine($"Linq as Parallel in: \t\t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");

            sum = 0;
            stopwatch.Restart();
            Parallel.For(0, numbers.Length, 
                () => 0d,
                (i, loop, localState) => localState + calculatedValue(numbers[i]), 
                (localState) => 
                { 
                    sum += localState;
                }
            );
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"Parallel.For and LocalState without lock in: \t{stopwatch.ElapsedMilliseconds} \twith result {sum}");
            Console.ForegroundColor = ConsoleColor.White;

            sum = 0;
            stopwatch.Restart();
            // Each worker starts a subtotal at 0 and adds its own iterations to it without
            // sharing. The final delegate runs once per worker with that subtotal, and the lock on
            // numbers makes those few merges into sum happen one at a time.
            Parallel.For(0, numbers.Length, 
                () => 0d, 
                (i, loop, localState) => localState + calculatedValue(numbers[i]), 
                (localState) => 
                {
                    lock (numbers) 
                    {
                        sum += localState;
                    }
                }
            );
            Console.WriteLine($"Parallel.For and LocalState with lock in: \t{stopwatch.ElapsedMilliseconds} \twith result {sum}");

            sum = 0;
            stopwatch.Restart();
            var tasks = new List<Task<double>>();
            int taskCount = Environment.ProcessorCount;
            int lastIndex = numbers.Length - 1;
            // Integer division gives every task an equal slice, and the last task's end is the
            // array length, so it also takes the remainder. With 40,000,000 items and 12
            // processors, rangeSize is 3,333,333 and the last task covers indexes 36,666,663 up to
            // 40,000,000.
            int rangeSize = (lastIndex + 1) / taskCount;
            for (int t = 0; t < taskCount; t++)
            {
                // These variables are declared inside the loop body, so each lambda captures its
                // own start and end rather than values from a later iteration.
                int rangeStart = t * rangeSize;
                int rangeEnd = t == taskCount - 1 ? lastIndex + 1 : (t + 1) * rangeSize;

                tasks.Add(Task.Run(() => {
                    double partialSum = 0;
                    for (int i = rangeStart; i < rangeEnd; i++)
                    {
                        partialSum += calculatedValue(numbers[i]);
                    }
                    return partialSum;
                }));
            }
            // Result blocks Main until every task finishes, and WhenAll returns the partial sums
            // in the order the tasks were added.
            double[] partialSums = Task.WhenAll(tasks).Result;
            sum = partialSums.Sum();
            Console.WriteLine($"Simple {taskCount} tasks in: \t\t\t\t{stopwatch.ElapsedMilliseconds} \twith result {sum}");
        }
    }
}
