/*
 * On Awake, records the loaded scene's resource path and this object's slash-separated hierarchy
 * path.
 */
using UnityEngine;

public class PlaymodePersistScript : MonoBehaviour
{
	public string ObjectIdentifier;

	public string ScenePath;

	public void Awake()
	{
		XmlAppSceneImport currentlyLoadedScene = State.ar<AssetBundleManager>().CurrentlyLoadedScene;
		if (currentlyLoadedScene == null)
		{
			e.eO.a("AssetBundleManager.CurrentlyLoadedScene is NULL", (Object)null);
			// Both fields keep their prior values when no scene is loaded.
			return;
		}
		ScenePath = currentlyLoadedScene.ResourcePath;
		Transform transform = base.transform;
		string text = transform.name;
		// Walks up to the root, prepending each ancestor's name, e.g. Root/Child/Leaf.
		while (transform.parent != null)
		{
			transform = transform.parent;
			text = transform.name + "/" + text;
		}
		ObjectIdentifier = text;
	}
}
