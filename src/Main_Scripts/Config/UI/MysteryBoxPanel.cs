/*
 * Fills one mystery box category panel: InitWithCategory tints the background with the category
 * colour and writes the localised category name into the heading.
 */
using UnityEngine;

public class MysteryBoxPanel : MonoBehaviour
{
    public UISprite background;
    public UILabel categoryName;

    public UIGrid commonGrid;
    public UIGrid specialGrid;
    public UIGrid rareGrid;

    public GameObject categoryItemPrefab;

	public void Start ()
    {		
	}
	
	public void InitWithCategory(MysteryBoxPrizeDistribution.Rarities category, float availableHeight)
    {
        this.background.color = category.m_CategoryColour;

        this.categoryName.text = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Category"), LocalisationManager.Instance.GetLocalisation(category.m_Id));

    }
}
