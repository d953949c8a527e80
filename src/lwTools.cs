using System.Collections;
using System.IO;
using UnityEngine;

public static class lwTools
{
	/// <summary>
	/// The text of an encrypted Resources file. This build ships no such file and holds no key to
	/// read one, so it gives an empty text.
	/// </summary>
	public static string LoadEncryptedTextFile(string sName)
	{
		if(Resources.Load(sName) != null)
			Debug.LogWarning("lwTools: " + sName + " is encrypted and can't be read by this build");
		return string.Empty;
	}

	/// <summary>
	/// Puts the picture sName (a .png in the persistent data folder, or under sFolder in it) on the
	/// sprite; the sprite keeps its texture when there is none. Nothing is drawn in this build, so the
	/// picture's pixels are not read.
	/// </summary>
	public static IEnumerator LoadTextureFromExternal(Sprite sprite, string sName, string sFolder)
	{
		string sPath = Path.Combine(Path.Combine(Application.persistentDataPath, sFolder), sName + ".png");
		if(File.Exists(sPath))
		{
			Texture2D texture = new Texture2D(4, 4);
			texture.name = sName;
			sprite.renderer.material.mainTexture = texture;
		}
		yield return null;
	}
}
