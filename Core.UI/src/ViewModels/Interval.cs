/*
 * A sensor's log interval as the interval picker lists it.
 */
namespace Core.UI.ViewModels
{
    public class Interval
    {
        public int Minutes { get; set; }

        public string FriendlyName { get; set; }
    }
}
