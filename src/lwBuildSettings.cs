using UnityEngine;

/// <summary>
/// Build-wide settings read at start from the "Settings" text. Without that text every setting keeps
/// its default: this is not a partner build.
/// </summary>
public static class lwBuildSettings
{
	static bool s_bPartnerBuild = false;

	/// <summary>
	/// Reads "name=value" lines; "PartnerBuild=1" marks a partner build.
	/// </summary>
	public static void LoadInitSettings(string sSettings)
	{
		if(string.IsNullOrEmpty(sSettings))
			return;
		foreach(string sLine in sSettings.Split('\n'))
		{
			string[] pair = sLine.Trim().Split('=');
			if(pair.Length == 2 && pair[0] == "PartnerBuild")
				s_bPartnerBuild = pair[1] == "1";
		}
	}

	public static bool IsPartnerBuild()
	{
		return s_bPartnerBuild;
	}
}
