/*
 * Declares an Overlay type whose only member is an empty constructor.
 */
using Core.Utility.Messages;
using Xamarin.Forms;

namespace Core.Utility
{
	public class Overlay
	{
		public Overlay()
		{
		}
	}
}
