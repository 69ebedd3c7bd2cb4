/*
 * Routing effect that resolves to the platform borderless button effect registered under its id.
 */
namespace Core.Utility.Effects
{
	using global::Xamarin.Forms;

    public class BorderlessButtonEffect : RoutingEffect
    {
		public BorderlessButtonEffect() : base("com.lannelor.BorderlessButtonEffect")
		{
		}
    }
}
