/*
 * One chart point, a timestamp on the x axis and a float on the y axis, raising a change
 * notification on each set so a bound chart redraws.
 */
using Core.Utility.Custom;
using System;
using PCLStorage;
using Xamarin.Forms;

namespace Core.UI.Models
{
    public class ChartModel : ImpNotifyPropertyChangedBase
    {
        private DateTime _xValues;
        private float _yValues;

        /// <summary>
        /// Assigns through the properties, so construction also raises both notifications.
        /// </summary>
        public ChartModel(DateTime XValue, float YValue)
        {
            this.XValue = XValue;
            this.YValue = YValue;
        }
		
        public DateTime XValue
        {
            get { return _xValues; }
            set
            {
                _xValues = value;
                OnPropertyChanged("XValue");
            }
        }
		
        public float YValue
        {
            get { return _yValues; }
            set
            {
                _yValues = value;
                OnPropertyChanged("YValue");
            }
        }
    }
}
