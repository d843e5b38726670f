// Rates the device once, from its memory and processors, for the
// effects, outfits and adverts that the game scales down on weaker devices.
using UnityEngine;

public class PerformanceDetector : SingletonMonoBehaviour<PerformanceDetector>
{
    public enum PerformanceLevel
    {
        UNKNOWN,
        LOW,
        MEDIUM,
        HIGH
    }

    public PerformanceLevel performanceLevel { get; private set; }

    public bool isComplete { get; private set; }

    public void calculatePerformanceLevel()
    {
        int lMemory = SystemInfo.systemMemorySize;
        int lProcessors = SystemInfo.processorCount;
        if (lMemory >= 3000 && lProcessors >= 4)
        {
            performanceLevel = PerformanceLevel.HIGH;
        }
        else if (lMemory >= 1500 && lProcessors >= 2)
        {
            performanceLevel = PerformanceLevel.MEDIUM;
        }
        else
        {
            performanceLevel = PerformanceLevel.LOW;
        }
        isComplete = true;
        Debug.Log(string.Format("[PerformanceDetector] {0} ({1}MB, {2} processors)", performanceLevel, lMemory, lProcessors));
    }
}
