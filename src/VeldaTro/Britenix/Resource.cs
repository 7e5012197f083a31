namespace VeldaTro.Britenix
{
	public partial class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}
