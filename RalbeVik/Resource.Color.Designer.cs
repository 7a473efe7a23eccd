#pragma warning disable 1591

namespace RalbeVik
{
	public partial class Resource
	{
		public partial class Color
		{
			static Color()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Color()
			{
			}
		}
	}
}
