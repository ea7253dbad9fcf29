/*
 * Exposes a static Parse entry point that hands the text straight to JSONNode.Parse.
 */
namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
}
