/*
 * Singleton component offering TakeScreenshot, which takes any object as its name argument.
 */
using BrivaRo.Metrics;
using System.Runtime.CompilerServices;

public class UIPanelScreenShot : SingletonMonoBehaviour<UIPanelScreenShot>
{
	public void TakeScreenshot(object name)
	{
	}
}
