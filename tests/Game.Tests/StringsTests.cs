using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EvneDor.Store.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's strings, from the host's scene 1: every key that the code asks for has a string in each language that ships
    // (en.json, fr.json), with the placeholders that the code fills; a saved language that does not ship falls back to English.
    public class StringsTests : HostGame
    {
        [Fact]
        public void EveryKeyTheCodeAsksForHasAStringInEachShippedLanguage()
        {
            StartGame();
            // LocalisationEnum (less its end marker), the literal key outside it, and the keys built from the shipped store and
            // from the scene's prizes, weekly hunt, outfit powers and values marked [UILocalisation].
            List<string> lKeys = Enum.GetNames(typeof(LocalisationEnum)).Where(lKey => lKey != "_MAX").Append("MysteryBox_Category").ToList();
            Dictionary<string, string> lLongDescriptions = Field<Dictionary<string, string>>(new GameObject().AddComponent<StoreItemTile>(), "m_LongDescriptionMapping");
            foreach (StoreFront lFront in StoreManager.Instance.StoreFrontList)
            {
                foreach (StoreItem lItem in lFront.Items)
                {
                    bool lWorn = lFront.Name == "Gear" || lFront.Name == "Headgear" || lFront.Name == "Skateboard" || lFront.Name == "Torso";
                    // The "_Upgrade" skip applies to all four worn fronts, not only boards.
                    if (lWorn && (lItem.Name == "Default" || lItem.Name.Contains("_Upgrade")))
                    {
                        // What the troll wears at first, and a board's upgrades, are never named.
                        continue;
                    }
                    lKeys.Add(lWorn ? StoreItemExtensions.GetLocalisedId(lItem.Name) : "Store_" + lItem.Name);
                    if (lFront.Name == "Gear")
                    {
                        // An outfit's own name, as its info window and the can-afford offer show it.
                        lKeys.Add(lItem.Name);
                    }
                    string lLong = "LongStoreDescription_" + lItem.Name;
                    if (lFront.Name == "Boosts")
                    {
                        // A boost's long description uses the tile's mapped key if it has one,
                        // else the plain key.
                        lKeys.Add(lLongDescriptions.TryGetValue(lLong, out string lMapped) ? lMapped : lLong);
                    }
                }
            }
            MysteryBoxManager lBoxes = MysteryBoxManager.Instance;
            foreach (MysteryBoxPrizeDistribution.Rarities lRarity in new[] { lBoxes.mysteryBoxPrizes, lBoxes.superMysteryBox, lBoxes.giftMysteryBox }.SelectMany(lBox => lBox.m_rarities))
            {
                lKeys.Add(lRarity.m_Id);
                lKeys.AddRange(lRarity.prizes.SelectMany(lPrize => Plural(lPrize.m_Id)));
            }
            WeeklyHuntData[] lHunt = WeeklyHuntManager.Instance.m_huntData;
            // Weeks are numbered from 1: three weeks give Week_1 to Week_3.
            lKeys.AddRange(lHunt.SelectMany(lWeek => Plural(lWeek.m_Id)).Concat(lHunt.Select((lWeek, i) => "Week_" + (i + 1))));
            lKeys.AddRange(OutfitPowerManager.Instance.m_OutfitPowers.Select(lPower => "OutfitPower_" + lPower.m_PowerType));
            // FindObjectsOfType returns only active objects, so scripts on inactive ones add no
            // keys here. The labels below include inactive ones through
            // GetComponentsInChildren(true).
            lKeys.AddRange(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().SelectMany(lScript => MarkedKeys(lScript, 0)));
            lKeys.AddRange(GameObject.Find("UI Root").GetComponentsInChildren<UILocalisation>(true).Where(lLabel => !lLabel.m_notLocalised).Select(lLabel => lLabel.m_Id));
            // Needed before ToDictionary below, which throws on a duplicate key. It also reports
            // each missing key once per language.
            lKeys = lKeys.Distinct().ToList();
            // A mission's text is built from its objective and length: every pair, and the scene's pool with its pickups.
            IEnumerable<Mission> lMissions = MissionManager.Instance.m_MissionPool.Concat(
                from Mission.EObjectiveType lType in Enum.GetValues(typeof(Mission.EObjectiveType))
                from Mission.EMissionLength lLength in Enum.GetValues(typeof(Mission.EMissionLength))
                select new Mission { m_ObjectiveType = lType, m_MissionLength = lLength });

            List<string> lFaults = new List<string>();
            Dictionary<string, string> lEnglish = null;
            // English must come first: its placeholders become the reference that every later
            // language is compared against.
            foreach (string lLanguage in new[] { "en", "fr" })
            {
                LocalisationManager lText = LocalisationManager.Instance;
                lText.LoadLocalisation(lLanguage);
                lFaults.AddRange(lKeys.Where(lKey => !lText.HasLocalisation(lKey)).Select(lKey => lLanguage + ": no " + lKey));
                lFaults.AddRange(lMissions.Select(lMission => lMission.GetMissionText()).Where(lShown => lShown.Contains("MISSING TEXT")).Select(lShown => lLanguage + ": " + lShown));
                Dictionary<string, string> lPlaceholders = lKeys.Where(lText.HasLocalisation).ToDictionary(lKey => lKey, lKey => Placeholders(lText.GetLocalisation(lKey)));
                // Keys that English lacks are already reported above, so they are not compared
                // here.
                lFaults.AddRange(lPlaceholders.Where(lPair => lEnglish != null && lEnglish.TryGetValue(lPair.Key, out string lWanted) && lWanted != lPair.Value)
                    .Select(lPair => lLanguage + ": placeholders of " + lPair.Key));
                lEnglish = lEnglish ?? lPlaceholders;
            }
            // All faults are gathered first, so one failure lists every missing key and mismatch.
            Assert.Empty(lFaults);
        }

        [Fact]
        public void ASavedLanguageThatDoesNotShipFallsBackToEnglish()
        {
            // As the language list saves the choice.
            PlayerPrefs.SetString("GameLanguage", "de");
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Send("HUDEndlessPage", "ButtonPause");
            Send("PauseMenu", "PauseMenuExitCallback");
            Assert.Equal("Are you sure you want to quit?", UI.Instance.GetLabel("ManagedLabel MessageMessage").text);
        }

        // A prize's name in the singular and the plural; "_Platform" is the id that a prize keeps until the scene names it.
        private static IEnumerable<string> Plural(string pId)
        {
            return pId == "_Platform" ? new string[0] : new[] { pId, pId + "s" };
        }

        private static string Placeholders(string pText)
        {
            // Placeholders are deduplicated and sorted, so their order in the sentence does not
            // matter. "{1} of {0}" and "{0} of {1}" both give "{0} {1}", but "{0:N0}" differs from
            // "{0}".
            return string.Join(" ", Regex.Matches(pText, @"\{\d+[^}]*\}|#").Select(lMatch => lMatch.Value).Distinct().OrderBy(lFound => lFound));
        }

        // The keys held by fields marked [UILocalisation], in a script and in the serialisable classes that it holds.
        private static IEnumerable<string> MarkedKeys(object pOwner, int pDepth)
        {
            // Private fields declared in base classes are not returned by this lookup, so keys
            // held there are not found.
            foreach (FieldInfo lField in pOwner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object lValue = lField.GetValue(pOwner);
                if (lField.IsDefined(typeof(UILocalisationAttribute), false))
                {
                    // A marked field holds a string or a string array. Null and empty entries are
                    // skipped.
                    foreach (string lKey in lValue as string[] ?? new[] { lValue as string })
                    {
                        if (!string.IsNullOrEmpty(lKey))
                        {
                            yield return lKey;
                        }
                    }
                }
                else if (pDepth < 3 && lValue != null && !(lValue is string) && !(lValue is UnityEngine.Object))
                {
                    // A value that is not enumerable is walked as itself.
                    foreach (object lHeld in lValue as IEnumerable ?? new[] { lValue })
                    {
                        // Structs fail IsClass, so dictionary entries (KeyValuePair) and other
                        // structs are never walked. Only serialisable classes from the game's
                        // assembly are.
                        if (lHeld != null && lHeld.GetType().IsClass && lHeld.GetType().IsSerializable && lHeld.GetType().Assembly == typeof(UIScreen).Assembly)
                        {
                            foreach (string lKey in MarkedKeys(lHeld, pDepth + 1))
                            {
                                yield return lKey;
                            }
                        }
                    }
                }
            }
        }
    }
}
