/*
 * Holds a single progress value that raises a change notification on every set, with no range
 * check.
 */
using System.Runtime.CompilerServices;
using Core.Utility.Custom;

namespace Core.Utility.ViewModels
{
	public class ProgressBarViewModel:ImpNotifyPropertyChangedBase
	{

        double _progressValue;


		public ProgressBarViewModel()
		{
		}

		public double ProgressValue
		{
			get => _progressValue;
            set
            {
				_progressValue = value;
				OnPropertyChanged(nameof(ProgressValue));
            }

		}
	}
}
