/*
 * Supplies an IConfigurationProvider whose SetConfiguration call has no effect.
 */
using Talnetec.Glue;

namespace Talnetec.Launcher
{
	public class Development : IConfigurationProvider
	{
		/// <summary>
		/// Returns immediately without reading or changing any state.
		/// </summary>
		public void SetConfiguration ()
		{
		}
	}
}
