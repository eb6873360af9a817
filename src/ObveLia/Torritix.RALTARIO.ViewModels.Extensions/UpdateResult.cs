/*
 * Summarises an update run as counts and a restart flag. The tickmark's visibility starts from
 * AllSuccessful and can later be overridden through IsTickMarkNeeded.
 */
namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class UpdateResult
    {
        public UpdateResult(int total, int succeeded, int failed, bool restart, int reAttempt = 0)
        {
            Total = total;
            Succeeded = succeeded;
            Failed = failed;
            ReAttempt = reAttempt;
            IsRestartRequired = restart;
            // Starts visible only when nothing failed; for example, (5, 4, 1) starts hidden.
            IsTickmarkVisible = AllSuccessful;
        }

        public int Total { get; private set; }

        public int Succeeded { get; private set; }

        public int Failed { get; private set; }

        public int ReAttempt { get; private set; }

        public bool IsRestartRequired { get; private set; }

        /// <summary>
        /// Looks only at Failed, so (5, 3, 0) counts as all successful even though Succeeded is
        /// less than Total.
        /// </summary>
        public bool AllSuccessful => Failed == 0;

        public bool IsTickmarkVisible { get; private set; }

        /// <summary>
        /// Overrides the visibility set in the constructor, whatever the counts say.
        /// </summary>
        public void IsTickMarkNeeded(bool isTickmark)
        {
            IsTickmarkVisible = isTickmark;
        }
    }
}
