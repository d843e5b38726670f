/*
 * Picks a word of the day from a fixed list by day of year, with the day boundary moved eight
 * hours later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyWordGenerator
{
	public static List<string> wordList = new List<string>() { "Miderel","Troll","Star","Witch","Race","Lava","Rock","Kart","Croco","Chest","Coin","Gems","Boost","Spring","Wings","Secret","Crash","Train","Speed","Maze","Mile","Stone","Game","Happy","Monkey","Safari","Acorn","Mirror","Crush","Flower","Flush","Rit","Rat","Rut","Toucan","Music","Candy" };
	public static string GetDailyWord()
	{
		var day = System.DateTime.Now.AddHours(-8).DayOfYear;
		// Wraps the day into the list. With 37 words, day 80 gives multiplier 2 and index 80 - 74
		// = 6 ("Rock"). Day 37 is not reduced and falls to the check below.
		if (day > wordList.Count)
		{
			var multiplier = day / wordList.Count;
			Debug.Log(string.Format("Dailyword: Day:{0} wordcount:{1} multiplier:{2} calc:{3}",day,wordList.Count,multiplier,multiplier* wordList.Count));
			day -= multiplier * wordList.Count;
		}
		if (day >= wordList.Count)
		{
			return wordList[0];
		}

        return wordList[day];
    }
}
