/*
 * Turns raw progress amounts into a running fraction of an expected total. It forwards that
 * fraction with the message to an optional handler.
 */
namespace FileCopier.Utils
{
    public delegate void ProgressHandler(string message, double progress);


    public class ProgressNormalizer 
    {
        ProgressHandler progress;
        double maxCount;

        double count;

        public ProgressNormalizer(double maxCount, ProgressHandler progress)
        {
            // A non-positive total becomes 1 to avoid dividing by zero. With maxCount 200 and
            // amounts 50 then 150, it forwards 0.25 then 1.0. Nothing caps the rate at 1.
            if (maxCount <= 0)
                maxCount = 1;

            this.progress = progress;
            this.maxCount = maxCount;
        }

        public void OnProgress(string message, double count)
        {
            this.count += count;

            double progressRate = this.count/maxCount;

            if (progress != null)
                progress(message, progressRate);
        }
    }
}
