#pragma warning disable 1591

namespace CalneLor.Droid
{
	public partial class Resource
	{
		static Resource()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Id
		{
			// aapt resource value: 0x7f0801da
			public const int toolbar = 2131231194;
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f0b0083
			public const int Toolbar = 2131427459;
		}
	}
}
