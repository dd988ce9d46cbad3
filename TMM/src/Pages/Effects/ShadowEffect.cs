/*
 * Routing effect resolved as "TMM.PanelShadowEffect". Its radius, color and X/Y offsets describe
 * the shadow the platform draws.
 */
using Xamarin.Forms;

namespace TMM.Pages.Effects
{
	public class ShadowEffect: RoutingEffect
	{
		public float Radius { get; set; }

		public Color Color { get; set; }
		public float DistanceX { get; set; }
		public float DistanceY { get; set; }

		public ShadowEffect() : base("TMM.PanelShadowEffect")
		{

		}
		
	}
}
