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
        public void Start()
        {
            if (_repeat == true) return;
            _repeat = true;
            Device.StartTimer(TimeSpan.FromSeconds(SecondsToBeat), () =>
            {
                HeartBearted();
                return _repeat;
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
