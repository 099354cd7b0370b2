using System;
using System.Windows.Threading;
using valvotec.sl.client.Log;

namespace valvotec.sl.client
{
    /// <summary>
    /// Hands out running totals that drop back to zero half a second after the first read of each
    /// window.
    /// </summary>
    public class Counter
    {
        #region Property

        /// <summary>
        /// Gets or sets the increment.
        /// </summary>
        /// <value>The increment.</value>
        public int Increment { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public TimeSpan Timeout { get; set; }

        #endregion

        private DispatcherTimer timer;

        private int currentCount;

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {

            get
            {
                // The timer starts only on the first read after a reset, and later reads do not
                // restart it, so the window is fixed, not sliding.
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(500);
                    timer.Tick += (o, e) =>
                    {
                        Reset();
                    };
                    timer.Start();
                }
                // With Increment 1, three reads within 500 ms return 1, 2, 3; the first read after
                // the tick returns 1.
                currentCount += Increment;
                LogManager.Ins.Log(currentCount.ToString());
                return currentCount;
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            currentCount = 0;
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }
    }
}
