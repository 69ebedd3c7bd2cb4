using Xamarin.Forms;

/// <summary>
/// PanelShadowEffect class contain the native effect class Shadow effect.
/// The PanelShadowEffect both have properties like color, radius and offset.
/// Any change in properties will update ShadowEffect.
/// </summary>
namespace Core.Utility.Effects
{
    /// <summary>
    /// Panel shadow effect.
    /// </summary>
    public class PanelShadowEffect : RoutingEffect
    {
        /// <summary>
        /// Gets or sets the elevation.
        /// </summary>
        /// <value>The elevation.</value>
        public float Elevation { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PanelShadowEffect"/> class.
        /// </summary>
        public PanelShadowEffect() : base("com.lannelor.PanelShadowEffect")
        {
        }
    }
}
