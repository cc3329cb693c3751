/*
 * Progress handler that ignores messages and sums the reported amounts; Count returns the running
 * total.
 */
namespace FileCopier.Utils
{
    public class ProgressCounter
    {
        double count;

        public ProgressCounter()
        {
        }

        public void OnProgress(string mesage, double count)
        {
            this.count += count;
        }

        public double Count
        {
            get
            {
                return count;
            }
        }
    }
}
