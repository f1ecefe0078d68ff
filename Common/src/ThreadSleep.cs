/*
 * Waits in 10 ms steps and stops early once the ref flag becomes false.
 */
namespace Common
{
    using System.Threading;
    public class ThreadSleep
    {
        private const int Step = 10;

        public static void Sleep(int Millisecond, ref bool IsSleeping)
        {
            // Integer division: 25 ms gives 2 steps, and anything below 10 gives none.
            int all = Millisecond / Step;
            while ((all-- > 0) && IsSleeping)
            {
                Thread.Sleep(Step);
            }
        }
    }
}
