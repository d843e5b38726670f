/*
 * Pickup that shows one letter model out of 26 children of letterModelRoot. While a word is
 * active, it shows the letter LetterPickupManager currently wants. Awake indexes the children by
 * letter and SetLetter swaps the visible one. The load presentation hooks show every letter, then
 * restore only the current one.
 */
using System;
using UnityEngine;

public class LetterPickup : PickupBase, ILoadPresentMessages
{
	public Transform letterModelRoot;
	
	private GameObject[] letters;
	private int currentLetterId = -1;
	
	public override void Awake()
	{
		base.Awake();

		letters = new GameObject[26];
		for (int i = 0; i < letterModelRoot.childCount; i++)
		{
			GameObject letterObj = letterModelRoot.GetChild(i).gameObject;
			// The last character of each child's name picks its slot, so a child named "Letter_b"
			// fills index 1. If two children end in the same letter, the later one takes the slot.
			char letterChar = char.ToUpper(letterObj.name[letterObj.name.Length - 1]);
			int letterIndex = CharToLetterIndex(letterChar);
			letters[letterIndex] = letterObj;
			letters[letterIndex].SetActive(false);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();

		if (SingletonMonoBehaviour<LetterPickupManager>.Instance.WordActive)
		{
			SetLetter(SingletonMonoBehaviour<LetterPickupManager>.Instance.GetCurrentLetter());
		}
		else
		{
			DisableAllCharacters();
		}
	}

	public override void RunValidation()
	{
		base.RunValidation();

		if (letterModelRoot == null)
		{
			throw new ValidationException("LetterModelRoot is not set!", this.gameObject);
		}
		else if(Application.isPlaying && letters != null)
		{
			// Checked only in play mode, after Awake has filled the array. Slot i is reported as
			// the letter with character code i + 65.
			if(letters.Length != 26)
				throw new ValidationException("Expected 26 letters", this.gameObject);

			for(int i = 0; i < letters.Length; i++)
			{
				if(letters[i] == null)
					throw new ValidationException("Missing Letter: '" + ((char)(i + 65)) + "'", this.gameObject);
			}
		}
	}

	public void DisableAllCharacters()
	{
		currentLetterId = -1;
		for (int i = 0; i < letters.Length; i++)
		{
			letters[i].SetActive(false);
		}
	}

	public int CharToLetterIndex(char pChar)
	{
		// Case-insensitive: 'c' and 'C' both give 2.
		return char.ToUpper(pChar) - 'A';
	}
	
	public void SetLetter(char pChar)
	{
		int letterIndex = CharToLetterIndex(pChar);

		if (currentLetterId != -1)
		{
			letters[currentLetterId].SetActive(false);
		}
		letters[letterIndex].SetActive(true);
		
		currentLetterId = letterIndex;
	}

	public void OnWillPresentForLoad()
	{
		for (int i = 0; i < letters.Length; i++)
		{
			letters[i].SetActive(true);
		}
	}

	public void OnDidPresentForLoad()
	{
		for (int i = 0; i < letters.Length; i++)
		{
			letters[i].SetActive(i == currentLetterId);
		}
	}
}
