using Xamarin.Forms;

/// <summary>
/// LowercaseButtonEffect changes the text of the button to lower case
/// </summary>
namespace Core.Utility.Effects
{
    /// <summary>
    /// LowercaseButton effect.
    /// </summary>
    public class LowercaseButtonEffect : RoutingEffect
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ButtonEffect"/> class.
        /// </summary>
        public LowercaseButtonEffect() : base("com.lannelor.LowercaseButtonEffect")
        {
        }
    }
}
