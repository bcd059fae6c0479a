// Stand-in for the registration service's RegData class, which can't be had: the IDE's "Get
// License Code" asks it for the store address. It is in the global namespace, as the IDE names it.
public class RegData
{
	/// <summary>The store's address for the product: always the store page the IDE names.</summary>
	public string RegGetBuyURL(string company, string product, string flag)
	{
		return "http://store.example/content/DriverTransition.aspx";
	}
}
