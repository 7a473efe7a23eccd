#pragma warning disable 1591

namespace RalbeVik {
	
	
	/// <summary>Auxiliary class that provides more flexibility in declaring references to resources through interfaces.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.99.45")]
	public partial class Resource {

		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
