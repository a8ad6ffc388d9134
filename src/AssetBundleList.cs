/*
 * Holds a list of asset bundle names separated by semicolons and can chain to a parent list.
 * GetAll walks the parent chain first, recursively, then appends this list's own names. Duplicates
 * are dropped and the first occurrence is kept. SkipParentList cuts the chain at this list.
 */
using System;
using System.Collections.Generic;

public class AssetBundleList
{
    public AssetBundleList(string configuredAssetBundles, bool skipParentList, AssetBundleList parentList)
    {
        ConfiguredAssetBundles = ExtractAssetBundleNames(configuredAssetBundles);
        SkipParentList = skipParentList;
        ParentList = parentList;
    }

    public string[] ConfiguredAssetBundles { get; private set; }

    public AssetBundleList ParentList { get; private set; }

    public bool SkipParentList { get; private set; }

    private static readonly char[] splitChar = { ';' };

	/// <summary>
	/// Example: parent "a;b" and own "b;c" give [a, b, c]. The HashSet filters duplicates while the
	/// List keeps the order.
	/// </summary>
	public string[] GetAll()
	{
		var parentAssetBundles = ((ParentList == null) || SkipParentList) ? new string[] { } : ParentList.GetAll();

		var listAssetBundles = new List<string>(parentAssetBundles.Length + ConfiguredAssetBundles.Length);
			
		var uniqueAssetBundles = new HashSet<string>();
		foreach (var bundle in parentAssetBundles)
		{
			if(uniqueAssetBundles.Add(bundle))
				listAssetBundles.Add(bundle);
		}
			
		foreach (var bundle in ConfiguredAssetBundles)
		{
			if(uniqueAssetBundles.Add(bundle))
				listAssetBundles.Add(bundle);
		}
			
		return listAssetBundles.ToArray();
	}
	
    private static string[] ExtractAssetBundleNames(string attributeValue)
    {
        if (string.IsNullOrEmpty(attributeValue))
            return new string[] { };

        // Only the whole string is trimmed, not each entry: " a; b " yields "a" and " b". Empty
        // entries such as the middle of "a;;b" are removed.
        return attributeValue.Trim().Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
    }
}
