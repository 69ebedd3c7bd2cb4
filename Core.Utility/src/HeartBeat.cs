/*
 * A lazily created singleton that, once started, sends "application_heartbeated" over
 * MessagingCenter every 60 seconds until stopped.
 */
using Xamarin.Forms;
using Core.Utility.Messages;
using System;

namespace Core.Utility
{
    public class HeartBeat
    {
        private static volatile HeartBeat _instance;
        private static readonly object _lockObj = new object();

        public static HeartBeat Instance()
        {
            if (_instance == null)
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new HeartBeat();
                    }
                }
            }
            return _instance;
        }

		const long SecondsToBeat = 60;
        private bool _repeat = false;
        /// <summary>
        /// Incremented on each Start, and a timer callback whose captured generation no longer
        /// matches ends itself. Example: Start (1), Stop, Start (2); the first timer's next tick
        /// sees 1 ≠ 2 and returns false.
        /// </summary>
        private int _generation = 0;
        public void Start()
        {
            // Repeated Start calls while running return here, so no second timer is added.
            if (_repeat == true) return;
            _repeat = true;
            int generation = ++_generation;
            Device.StartTimer(TimeSpan.FromSeconds(SecondsToBeat), () =>
            {
                if (!_repeat || generation != _generation) return false;
                HeartBearted();
                return true;
            });
        }

        public void Stop()
        {
            _repeat = false;
        }

        void HeartBearted()
        {
            MessagingCenter.Send<HeartBeat>(this, "application_heartbeated");
        }
    }
}
