/*
 * Tapping this map object always shows the storage window.
 */
using Mimenia.SDK.GUI;

public class StorageMapObject : MapObject
{
	public override void OnTap()
	{
		UIStorageInterface.Show();
	}
}
