/*
 * At Start, reads the buildInformation JSON resource, keeps its buildNumber in m_Version, and
 * reports the version and build configuration to MoonBug.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class GallavikLog : SingletonMonoBehaviour<GallavikLog>
{
	public string m_Version = "";

	// configuration version
	private string m_BuildConfig = "";
	public string GetBuildConfig()
	{
		string debugSuffix = "";
		if (debugSuffix != m_BuildConfig)
		{
			return debugSuffix + "/" + m_BuildConfig;
		}
		return debugSuffix;
	}

	private void Start()
	{
		// application
		TextAsset buildInfoFile = (TextAsset)Resources.Load("buildInformation", typeof(TextAsset));
		if (buildInfoFile != null)
		{
			// Json.Deserialize's result is cast to a dictionary, so the file must hold a JSON
			// object at the top level.
			Dictionary<string, object> infoDataDictionary = (Dictionary<string, object>)Json.Deserialize(buildInfoFile.text);
			if (infoDataDictionary.ContainsKey("buildNumber"))
			{
				m_Version = infoDataDictionary["buildNumber"].ToString();
			}
			else
			{
				Debug.LogError ("[Application] buildInformation does not contain 'buildNumber' entry");
			}
		}
		else
		{
			Debug.LogError ("[Application] buildInformation text asset missing. No build numbers available");
		}

		// Reported even when the resource or key was missing, using whatever m_Version already
		// held.
		MoonBug.ApplicationData(MoonBug.iLogCollector.LogTypes.BuildVersion, string.Format("Build Number: " + m_Version));

		// configuration version
		MoonBug.ApplicationData(MoonBug.iLogCollector.LogTypes.BuildConfiguration, string.Format("Config: " + GetBuildConfig()));
	}
}
