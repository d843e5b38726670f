/*
 * Groups the AnimationItems from the Inspector list by base name and drives a Unity legacy
 * Animation component from those groups. An item whose name ends in an "_In", "_Out" or
 * "_Variant…" suffix becomes the intro, outro or alternate take of its group. Start builds the
 * dictionary and discards the list. PreLoadAnimation registers each group's clips as states on the
 * component and builds the weighted shuffle bags, and PlayAnimation(string) needs those states to
 * exist. A play call crossfades out of the current group's outro, through the new group's intro,
 * into a weighted random take. Linked groups hand the chosen take index to each other so paired
 * animations pick matching takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationManager : MonoBehaviour
{
    /// <summary>
    /// One Inspector entry. m_Name is both where its group and role are read from and the state
    /// name passed to the Animation component at play time.
    /// </summary>
    [Serializable]
    public class AnimationItem
    {
        public string m_Name;

        public AnimationClip m_Clip;

        /// <summary>
        /// Crossfade length in seconds. For variants it is overwritten by the main item's value.
        /// </summary>
        public float m_BlendTime = 0.1f;

        public WrapMode m_Loop;

        /// <summary>
        /// Copied onto the AnimationState's speed each time the item is played, so changing it
        /// affects the next play, not the current one.
        /// </summary>
        public float m_Speed = 1f;

        /// <summary>
        /// Key of another group, resolved once after loading. The take index picked here is forced
        /// onto that group's next pick.
        /// </summary>
        public string linkedAnimName;

        /// <summary>
        /// Relative weight that decides this item's share of the ten slots in the group's shuffle
        /// bag.
        /// </summary>
        public float m_variantWeighting = 1f;
    }

    /// <summary>
    /// One logical animation: an optional intro, a main item, an optional outro and any number of
    /// alternate takes.
    /// </summary>
    [Serializable]
    public class AnimationGrouping
    {
        public AnimationItem animIn;

        public AnimationItem anim;

        public AnimationItem animOut;

        /// <summary>
        /// Set to the first intro or outro added, and always replaced by the main item when it
        /// arrives. Cleared only by removeAnim.
        /// </summary>
        public AnimationItem activeAnim;

        public AnimationGrouping linkedAnim;

        /// <summary>
        /// -1 means no forced pick. Otherwise it is a take index in the bag's numbering (0 = main,
        /// k = variations[k-1]) that the next GetRandomAnim consumes.
        /// </summary>
        public int nextAnimVariation = -1;

        /// <summary>
        /// Built only by PreLoadAnimations when the group has at least one variation. While it is
        /// null, GetRandomAnim returns the main item.
        /// </summary>
        private ShuffleBag<int> weightShuffle;

        public List<AnimationItem> variations = new List<AnimationItem>();

        /// <summary>
        /// Gets one entry per variant plus one for the main item, in arrival order. The shuffle bag
        /// reads the items' own weights instead.
        /// </summary>
        public List<float> variationWeighting = new List<float>();

        /// <summary>
        /// Must run after every group exists, because it reads the manager's dictionary. linkedAnim
        /// stays null for a name that matches no group.
        /// </summary>
        public void LookupLinkedAnim(AnimationManager am)
        {
            if (anim != null && anim.linkedAnimName != null)
            {
                linkedAnim = am.FindAnimation(anim.linkedAnimName);
            }
        }

        /// <summary>
        /// p is the text after the last underscore, or "" for the main item. The "variant" test
        /// comes first, and all tests are case-insensitive prefix matches, so "Inner" also counts
        /// as an intro.
        /// </summary>
        public void AddAnim(AnimationItem anim, string p)
        {
            // Variants share the main item's loop, speed and blend settings but keep their own
            // clip and weight.
            if (p.StartsWith("variant", StringComparison.CurrentCultureIgnoreCase))
            {
                if (this.anim != null)
                {
                    anim.m_Loop = this.anim.m_Loop;
                    anim.m_Speed = this.anim.m_Speed;
                    anim.m_BlendTime = this.anim.m_BlendTime;
                }
                variations.Add(anim);
                variationWeighting.Add(anim.m_variantWeighting);
            }
            else if (p.StartsWith("in", StringComparison.CurrentCultureIgnoreCase))
            {
                // An intro or outro becomes active only if nothing is active yet; the main item
                // always takes over.
                if (activeAnim == null)
                {
                    activeAnim = anim;
                }
                animIn = anim;
            }
            else if (p.StartsWith("out", StringComparison.CurrentCultureIgnoreCase))
            {
                if (activeAnim == null)
                {
                    activeAnim = anim;
                }
                animOut = anim;
            }
            else
            {
                this.anim = anim;
                activeAnim = anim;
                variationWeighting.Add(this.anim.m_variantWeighting);
                // Backfills the shared settings into variants that were listed before the main
                // item.
                for (int i = 0; i < variations.Count; i++)
                {
                    variations[i].m_Loop = this.anim.m_Loop;
                    variations[i].m_Speed = this.anim.m_Speed;
                    variations[i].m_BlendTime = this.anim.m_BlendTime;
                }
            }
        }

        /// <summary>
        /// Variants are removed from the list; any other item is cleared from every slot that
        /// references it. Returns true when the group has no intro, main item, outro or variants
        /// left.
        /// </summary>
        public bool removeAnim(AnimationItem animationItem)
        {
            if (!variations.Remove(animationItem))
            {
                if (animIn == animationItem)
                {
                    animIn = null;
                }
                if (anim == animationItem)
                {
                    anim = null;
                }
                if (animOut == animationItem)
                {
                    animOut = null;
                }
                if (activeAnim == animationItem)
                {
                    activeAnim = null;
                }
            }
            if (animIn == null && anim == null && animOut == null && variations.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the clip only when the component has no state with that name, so repeated preloads
        /// add nothing twice. Playing it with StopAll also stops every other state.
        /// </summary>
        private void PreLoadAnimation(UnityEngine.Animation anim, AnimationItem item, string animName)
        {
            if (anim[animName] == null && item.m_Clip != null)
            {
                anim.AddClip(item.m_Clip, animName);
                anim[animName].wrapMode = item.m_Loop;
                anim.Play(animName, PlayMode.StopAll);
            }
        }

        /// <summary>
        /// State names are key, key_In, key_Out and key_Variant1…N, numbered from 1.
        /// </summary>
        internal void PreLoadAnimations(UnityEngine.Animation anim, string animName)
        {
            if (animIn != null)
            {
                PreLoadAnimation(anim, animIn, animName + "_In");
            }
            if (this.anim != null)
            {
                PreLoadAnimation(anim, this.anim, animName);
            }
            if (animOut != null)
            {
                PreLoadAnimation(anim, animOut, animName + "_Out");
            }
            for (int i = 0; i < variations.Count; i++)
            {
                PreLoadAnimation(anim, variations[i], string.Format("{0}_Variant{1}", animName, i + 1));
            }
            // Example: main weight 1 and variants weighted 1 and 2 give a total of 4. The main
            // item takes floor(1/4·10)=2 slots (0–1, left at 0), variant 1 takes floor(2.5)=2
            // slots (2–3, value 1), and variant 2 takes 5 slots (4–8, value 2). Slot 9 keeps its
            // default 0, so rounding leftovers go to the main item. The main item must be present
            // here.
            if (variations.Count > 0)
            {
                float num = this.anim.m_variantWeighting;
                int num2 = 10;
                for (int j = 0; j < variations.Count; j++)
                {
                    num += variations[j].m_variantWeighting;
                }
                int[] array = new int[num2];
                int num3 = Mathf.FloorToInt(this.anim.m_variantWeighting / num * (float)num2);
                for (int k = 0; k < variations.Count; k++)
                {
                    int num4 = Mathf.FloorToInt(variations[k].m_variantWeighting / num * (float)num2);
                    for (int l = num3; l < num3 + num4; l++)
                    {
                        array[l] = k + 1;
                    }
                    num3 += num4;
                }
                weightShuffle = new ShuffleBag<int>(array);
            }
        }

        /// <summary>
        /// A forced index wins over a bag draw and is cleared once used. The chosen index is then
        /// pushed to the linked group so it plays the same numbered take.
        /// </summary>
        internal AnimationItem GetRandomAnim()
        {
            if (weightShuffle != null)
            {
                int num;
                if (nextAnimVariation != -1)
                {
                    num = nextAnimVariation;
                    nextAnimVariation = -1;
                }
                else
                {
                    num = weightShuffle.Next();
                }
                if (linkedAnim != null)
                {
                    linkedAnim.nextAnimVariation = num;
                }
                if (num == 0)
                {
                    return anim;
                }
                num--;
                // An index past this group's variants, for example one forced by a linked group
                // with more takes, yields null. The private PlayAnimation then plays nothing and
                // returns false.
                if (num < variations.Count)
                {
                    return variations[num];
                }
                return null;
            }
            // With no bag, any forced index is discarded.
            nextAnimVariation = -1;
            return anim;
        }

        /// <summary>
        /// Any other suffix, including "variant", maps to the main item.
        /// </summary>
        internal AnimationItem GetAnimFromSuffix(string v)
        {
            if (v.StartsWith("in", StringComparison.CurrentCultureIgnoreCase))
            {
                return animIn;
            }
            if (v.StartsWith("out", StringComparison.CurrentCultureIgnoreCase))
            {
                return animOut;
            }
            return anim;
        }

        /// <summary>
        /// Matches states by each item's m_Name. The main item's name is read without a check, so
        /// the group needs a main item.
        /// </summary>
        public bool IsAnimPlaying(UnityEngine.Animation animObject, bool checkInAndOut = false)
        {
            if (checkInAndOut)
            {
                if (animIn != null && animObject.IsPlaying(animIn.m_Name))
                {
                    return true;
                }
                if (animOut != null && animObject.IsPlaying(animOut.m_Name))
                {
                    return true;
                }
            }
            if (!animObject.IsPlaying(anim.m_Name))
            {
                for (int i = 0; i < variations.Count; i++)
                {
                    if (animObject.IsPlaying(variations[i].m_Name))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs the names of playing states. Variants are logged only when the main item is not
        /// playing.
        /// </summary>
        internal void DebugIsAnimPlaying(UnityEngine.Animation animObject, bool checkInAndOut = false)
        {
            if (checkInAndOut)
            {
                if (animIn != null && animObject.IsPlaying(animIn.m_Name))
                {
                    Debug.Log(animIn.m_Name);
                }
                if (animOut != null && animObject.IsPlaying(animOut.m_Name))
                {
                    Debug.Log(animOut.m_Name);
                }
            }
            if (animObject.IsPlaying(anim.m_Name))
            {
                Debug.Log(anim.m_Name);
            }
            else
            {
                for (int i = 0; i < variations.Count; i++)
                {
                    if (animObject.IsPlaying(variations[i].m_Name))
                    {
                        Debug.Log(variations[i].m_Name);
                    }
                }
            }
        }

        /// <summary>
        /// Takes effect on the next play, when the private PlayAnimation copies m_Speed to the
        /// state.
        /// </summary>
        public void SetAnimGroupSpeed(float animSpeed)
        {
            if (animIn != null)
            {
                animIn.m_Speed = animSpeed;
            }
            if (anim != null)
            {
                anim.m_Speed = animSpeed;
            }
            if (animOut != null)
            {
                animOut.m_Speed = animSpeed;
            }
            for (int i = 0; i < variations.Count; i++)
            {
                variations[i].m_Speed = animSpeed;
            }
        }
    }

    /// <summary>
    /// Maps in turn to Animation.Play, CrossFade, PlayQueued and CrossFadeQueued.
    /// </summary>
    public enum ePLayType
    {
        Play,
        CrossFade,
        Queue,
        CrossFadeQueue
    }

    public string CurrentAnimation => m_CurrentAnimation;
    /// <summary>
    /// Full name given to the last PlayAnimation(string) call. It is "" after Stop, or once its
    /// group is found not playing. Because it is used as a group key, only base names find their
    /// group.
    /// </summary>
    private string m_CurrentAnimation = "";

    /// <summary>
    /// Set to null after loading.
    /// </summary>
    public List<AnimationItem> m_AnimationList;
    /// <summary>
    /// Null until Start or PreLoadAnimation runs; the lookup methods assume it exists.
    /// </summary>
    private Dictionary<string, AnimationGrouping> m_AnimationDictionary;

    public UnityEngine.Animation m_Animation;

    private void Start()
    {
        LoadAnimsIntoDictionary();
    }

    /// <summary>
    /// Splits each name at its last underscore. "Run_In" joins group "Run" as its intro, and "Run"
    /// alone becomes its main item. In "Run_Fast" the suffix is not recognised, so the whole name
    /// becomes a separate group's main item.
    /// </summary>
    private void LoadAnimsIntoDictionary()
    {
        if (m_AnimationList != null && m_AnimationList.Count > 0)
        {
            m_AnimationDictionary = new Dictionary<string, AnimationGrouping>();
            for (int i = 0; i < m_AnimationList.Count; i++)
            {
                AnimationItem animationItem = m_AnimationList[i];
                int num = animationItem.m_Name.LastIndexOf('_');
                string text = (num < 0) ? animationItem.m_Name : animationItem.m_Name.Substring(0, num);
                string text2 = (num < 0) ? "" : animationItem.m_Name.Substring(num + 1, animationItem.m_Name.Length - num - 1);
                if (!text2.StartsWith("in", StringComparison.CurrentCultureIgnoreCase) && !text2.StartsWith("out", StringComparison.CurrentCultureIgnoreCase) && !text2.StartsWith("variant", StringComparison.CurrentCultureIgnoreCase))
                {
                    text = animationItem.m_Name;
                    text2 = "";
                }
                if (!m_AnimationDictionary.ContainsKey(text))
                {
                    m_AnimationDictionary.Add(text, new AnimationGrouping());
                }
                m_AnimationDictionary[text].AddAnim(animationItem, text2);
            }
        }
        // Leaves an empty dictionary when the list was empty, so later lookups do not hit null.
        if (m_AnimationDictionary == null)
        {
            m_AnimationDictionary = new Dictionary<string, AnimationGrouping>();
        }
        // Links are resolved in a second pass so a group can link to one listed after it.
        foreach (KeyValuePair<string, AnimationGrouping> item in m_AnimationDictionary)
        {
            item.Value.LookupLinkedAnim(this);
        }
        m_AnimationList = null;
    }

    /// <summary>
    /// Expects a group key. The suffix split is used only for the existence check; every later
    /// state lookup uses the full name.
    /// </summary>
    public void PlayAnimation(string lAnimName, bool playInstant = false)
    {
        if (m_Animation != null)
        {
            string[] animationNameAndSuffix = GetAnimationNameAndSuffix(lAnimName);
            if (!m_AnimationDictionary.ContainsKey(animationNameAndSuffix[0]))
            {
                return;
            }
            AnimationGrouping animationGrouping = m_AnimationDictionary[animationNameAndSuffix[0]];
            AnimationGrouping animationGrouping2 = null;
            if (m_AnimationDictionary.ContainsKey(m_CurrentAnimation))
            {
                animationGrouping2 = m_AnimationDictionary[m_CurrentAnimation];
                // A forced take on the target survives only when the current group is the one
                // linked to it. Any other switch drops it.
                if (animationGrouping != null && animationGrouping2 != null && animationGrouping.nextAnimVariation != -1 && animationGrouping2.linkedAnim != animationGrouping)
                {
                    animationGrouping.nextAnimVariation = -1;
                }
                // If the current group has stopped on its own, the call is treated as starting
                // from idle, so no outro is played.
                if (!m_AnimationDictionary[m_CurrentAnimation].IsAnimPlaying(m_Animation))
                {
                    m_CurrentAnimation = "";
                    animationGrouping2 = null;
                }
            }
            string lName = "";
            // Nothing happens until a state with this name exists, normally added by
            // PreLoadAnimation.
            if (m_Animation[lAnimName] != null)
            {
                // Replaying the animation that is already current stops it first, so it restarts.
                if (animationGrouping.IsAnimPlaying(m_Animation) && m_CurrentAnimation == lAnimName)
                {
                    m_Animation.Stop(lAnimName);
                }
                bool flag = false;
                lName = m_CurrentAnimation + "_Out";
                // The old group's outro is used only for a non-instant switch when a
                // "<current>_Out" state exists. The intro and take are then queued behind it.
                if (!playInstant && m_Animation[lName] != null)
                {
                    PlayAnimation(ePLayType.CrossFade, lName, animationGrouping2.animOut);
                    m_CurrentAnimation = lAnimName;
                    lName = lAnimName + "_In";
                    if (m_Animation[lName] != null)
                    {
                        PlayAnimation(ePLayType.Queue, lName, animationGrouping.animIn);
                        flag = PlayAnimation(ePLayType.Queue, lAnimName, animationGrouping.GetRandomAnim());
                    }
                    else
                    {
                        flag = PlayAnimation(ePLayType.CrossFadeQueue, lAnimName, animationGrouping.GetRandomAnim());
                    }
                }
                else
                {
                    m_CurrentAnimation = lAnimName;
                    lName = lAnimName + "_In";
                    if (m_Animation[lName] != null)
                    {
                        PlayAnimation((!playInstant) ? ePLayType.CrossFade : ePLayType.Play, lName, animationGrouping.animIn);
                        flag = PlayAnimation(ePLayType.CrossFadeQueue, lAnimName, animationGrouping.GetRandomAnim());
                    }
                    else
                    {
                        flag = PlayAnimation((!playInstant) ? ePLayType.CrossFade : ePLayType.Play, lAnimName, animationGrouping.GetRandomAnim());
                    }
                }
                // flag is true only if a take actually started. For a state that plays once, the
                // outro is queued to follow it.
                if (flag && m_Animation[lAnimName].wrapMode == WrapMode.Once)
                {
                    lName = lAnimName + "_Out";
                    if (m_Animation[lName] != null)
                    {
                        PlayAnimation(ePLayType.Queue, lName, animationGrouping.animOut);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Length in seconds of the state's clip, or 0 for an unknown name.
    /// </summary>
    public float GetAnimationLength(string lAnimName)
    {
        if (m_Animation[lAnimName] != null)
        {
            return m_Animation[lAnimName].clip.length;
        }
        return 0f;
    }

    public void PlayAnimationInstant(string lAnimName)
    {
        PlayAnimation(lAnimName, true);
    }

    /// <summary>
    /// Uses the same split as the loader, except an unrecognised suffix returns null, not "".
    /// "Jump_Out" gives ["Jump","Out"] and "Jump_High" gives ["Jump_High", null].
    /// </summary>
    public static string[] GetAnimationNameAndSuffix(string fullName)
    {
        int num = fullName.LastIndexOf('_');
        string item = (num < 0) ? fullName : fullName.Substring(0, num);
        string item2 = (num < 0) ? "" : fullName.Substring(num + 1, fullName.Length - num - 1);
        if (!item2.StartsWith("in", StringComparison.CurrentCultureIgnoreCase) && !item2.StartsWith("out", StringComparison.CurrentCultureIgnoreCase) && !item2.StartsWith("variant", StringComparison.CurrentCultureIgnoreCase))
        {
            item = fullName;
            item2 = null;
        }
        return new string[2]
        {
            item,
            item2
        };
    }

    /// <summary>
    /// Always plays the group's main item, whatever suffix lName carries and whatever variations
    /// exist. It does nothing if the group or its main item is missing.
    /// </summary>
    public void PlayAnimation(ePLayType lType, string lName)
    {
        string[] animationNameAndSuffix = GetAnimationNameAndSuffix(lName);
        AnimationGrouping animationGrouping = FindAnimation(animationNameAndSuffix[0]);
        if (animationGrouping != null)
        {
            AnimationItem animationItem = animationGrouping.anim;
            if (animationItem != null)
            {
                PlayAnimation(lType, lName, animationItem);
            }
        }
    }

    /// <summary>
    /// The state is chosen by animItem.m_Name. Returns false for a null item or a state the
    /// component lacks. Wrap mode and speed are applied before starting.
    /// </summary>
    private bool PlayAnimation(ePLayType lType, string lName, AnimationItem animItem)
    {
        if (animItem != null)
        {
            if (m_Animation[animItem.m_Name] == null)
            {
                return false;
            }
            m_Animation[animItem.m_Name].wrapMode = animItem.m_Loop;
            m_Animation[animItem.m_Name].speed = animItem.m_Speed;
            // With nothing playing, queued and crossfade requests become a plain Play, so the clip
            // starts at once.
            if (!m_Animation.isPlaying)
            {
                lType = ePLayType.Play;
            }
            switch (lType)
            {
                case ePLayType.Play:
                    m_Animation.Play(animItem.m_Name);
                    break;
                case ePLayType.CrossFade:
                    m_Animation.CrossFade(animItem.m_Name, animItem.m_BlendTime);
                    break;
                case ePLayType.Queue:
                    m_Animation.PlayQueued(animItem.m_Name);
                    break;
                case ePLayType.CrossFadeQueue:
                    m_Animation.CrossFadeQueued(animItem.m_Name, animItem.m_BlendTime);
                    break;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the dictionary if Start has not run yet, then registers every group's states. Call it
    /// before PlayAnimation(string) for states that are not already on the component.
    /// </summary>
    public void PreLoadAnimation()
    {
        if (m_AnimationDictionary == null)
        {
            LoadAnimsIntoDictionary();
        }
        if (m_Animation != null)
        {
            foreach (KeyValuePair<string, AnimationGrouping> item in m_AnimationDictionary)
            {
                string key = item.Key;
                item.Value.PreLoadAnimations(m_Animation, key);
            }
        }
    }

    /// <summary>
    /// Returns null for keys that are not groups.
    /// </summary>
    public AnimationGrouping FindAnimation(string lAnimName)
    {
        if (!m_AnimationDictionary.ContainsKey(lAnimName))
        {
            return null;
        }
        return m_AnimationDictionary[lAnimName];
    }

    /// <summary>
    /// Clearing the current name means the next PlayAnimation(string) plays no outro.
    /// </summary>
    public void Stop()
    {
        m_Animation.wrapMode = WrapMode.Default;
        m_Animation.Stop();
        m_CurrentAnimation = "";
    }

    public bool IsPlayingAnyAnim()
    {
        return m_Animation.isPlaying;
    }

    public bool IsPlaying(string lName)
    {
        return m_Animation.IsPlaying(lName);
    }

    public AnimationState GetAnimationState(string lName)
    {
        return m_Animation[lName];
    }

    /// <summary>
    /// Also counts the group's intro and outro. Returns false for unknown keys.
    /// </summary>
    public bool IsPlayingTypeOf(string lName)
    {
        if (m_AnimationDictionary.ContainsKey(lName))
        {
            return m_AnimationDictionary[lName].IsAnimPlaying(m_Animation, true);
        }
        return false;
    }

    public void DebugPlaying()
    {
        foreach (KeyValuePair<string, AnimationGrouping> item in m_AnimationDictionary)
        {
            item.Value.DebugIsAnimPlaying(m_Animation, true);
        }
    }

    public bool AnimationExists(string lAnimName)
    {
        if (FindAnimation(lAnimName) != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the main item's clip, so the group needs a main item.
    /// </summary>
    public AnimationClip FindAnimationClip(string lAnimName)
    {
        AnimationGrouping animationGrouping = FindAnimation(lAnimName);
        if (animationGrouping != null)
        {
            return animationGrouping.anim.m_Clip;
        }
        return null;
    }

    public void ClearQueue()
    {
    }
}
