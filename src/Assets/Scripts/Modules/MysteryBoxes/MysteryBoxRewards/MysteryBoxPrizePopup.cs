/*
 * Lists the mystery box prizes by rarity. ShowMenu runs the base screen setup, builds the panels
 * through SetupUI and then resets the scroll view. SetupUI chooses the jackpot type from whether
 * the current daily event is a mystery box bonus and shows the matching jackpot root. It then
 * walks the rarities: each non-jackpot rarity fills the next grid in order, and the rarity for the
 * chosen jackpot type writes its first prize's maximum quantity into every jackpot label.
 * PopulatePanel clears a grid and fills it with row grids of prize items sized to fit the grid's
 * widget.
 */
using System;
using UnityEngine;

public class MysteryBoxPrizePopup : UISingletonScreen< MysteryBoxPrizePopup > {
	private GameController.backButtonDelegate m_prevBackButtonCallback;
	/// <summary>
	/// Filled in order by non-jackpot rarities, so this needs one entry per such rarity.
	/// </summary>
	public UIGrid[] grids = new UIGrid[3];
	public GameObject categoryItemPrefab;
	public GameObject prizeGridItem;
	public GameObject jackpotRootNormal;
	public GameObject jackpotRootDailyEvent;
	public UILabel[] jackpotPrizeLabels;

	public Action<MysteryBoxPrizePopup> OnHidden;
	System.Action NextAction;
	
	GameObject[] mPanels;

	[SerializeField]
	private UIScrollView m_scrollView;

	#region Overrides
	protected override string m_ScreenName
	{
		get { return "MysteryBoxPrizes"; }
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
	    SetupUI();
		m_scrollView.ResetPosition();
	}
    #endregion


    void SetupUI()
	{
		int setNum = 0;
		MysteryBoxPrizeDistribution.eJackPotType jackpotType;
		if (DailyEventManager.Instance.currentEvent != null && DailyEventManager.Instance.currentEvent.type == eDailyEventType.MysteryBoxBonus)
		{
			jackpotType = MysteryBoxPrizeDistribution.eJackPotType.DailyEventJackpot;
		}
		else
		{
			jackpotType = MysteryBoxPrizeDistribution.eJackPotType.NormalJackpot;
		}

		jackpotRootDailyEvent.SetActive(jackpotType == MysteryBoxPrizeDistribution.eJackPotType.DailyEventJackpot);
		jackpotRootNormal.SetActive(jackpotType == MysteryBoxPrizeDistribution.eJackPotType.NormalJackpot);

		for (var i = 0; i < MysteryBoxManager.Instance.mysteryBoxPrizes.m_rarities.Count; i++)
		{
			MysteryBoxPrizeDistribution.Rarities rarity = MysteryBoxManager.Instance.mysteryBoxPrizes.m_rarities[i];
			// Jackpot rarities of the type not chosen are skipped entirely.
			if (rarity.jackpotType == MysteryBoxPrizeDistribution.eJackPotType.None)
			{
				PopulatePanel(rarity, grids[setNum++]);
			}

			else if (rarity.jackpotType == jackpotType)
			{
				for (var j = 0; j < this.jackpotPrizeLabels.Length; j++)
				{
					jackpotPrizeLabels[j].text = rarity.prizes[0].quantityMax.ToString();
				}
			}

		}



	}

	/// <summary>
	/// Rebuilds one rarity's panel, so calling it again replaces the earlier contents.
	/// </summary>
	public void PopulatePanel(MysteryBoxPrizeDistribution.Rarities category, UIGrid grid)
	{
		//remove existing
		Generic.DestroyChildren(grid.transform);

		//setup grid
		UIGrid g = (UnityEngine.Object.Instantiate(prizeGridItem) as GameObject).GetComponent<UIGrid>();
		Generic.ObjectAttach(g.transform, grid.transform);
		int lNumInRow =  0;

		//find size for each elem
		var widget = grid.GetComponent<UIWidget>();
		// Example: 7 prizes with maxPerLine 3 in a 600x300 widget give 3 rows, slots 200 wide
		// (600/3) and 100 high (300/3).
		int lRows = Mathf.CeilToInt(category.prizes.Count / (float)g.maxPerLine);
		int lWidth = (int)(widget.width / (float)Mathf.Min(category.prizes.Count, g.maxPerLine));
		int lHeight = widget.height / lRows;
		
		//get size of cells
		GameObject gg = UnityEngine.Object.Instantiate(categoryItemPrefab) as GameObject;
		UIWidget temp = gg.GetComponent<UIWidget>( );
		// The item prefab's width-to-height ratio is used to fit each item into its slot without
		// changing its shape.
		float ratio = (float)temp.width / temp.height;
		int lCellWidth;
		int lCellHeight;
		// Example: a ratio of 1.5 with a slot of 200x100 gives 150 < 200, so items become 150x100
		// (height-limited); otherwise width limits the size and height follows from the ratio.
		if( lHeight * ratio < lWidth )
		{
			lCellWidth = (int)(lHeight * ratio);
			lCellHeight = lHeight;
		}
		else
		{
			lCellWidth = lWidth;
			lCellHeight = (int)((1f / ratio) * lWidth);
		}
		// Grid cells take the full slot size, while item widgets get the aspect-fitted size.
		g.cellWidth = lWidth;
		g.cellHeight = lHeight;

		//populate prizes
		for( var i = 0 ; i < category.prizes.Count ; i++ )
		{
			//get datat to display
			var latestPrize = category.prizes[i];

			//new row
			if( lNumInRow >= 3 )
			{
				// Once a row holds three items, it is queued for layout and a fresh row grid is
				// attached for the next items.
				g.repositionNow = true;
				g = (UnityEngine.Object.Instantiate(prizeGridItem) as GameObject).GetComponent<UIGrid>();
				Generic.ObjectAttach(g.transform, grid.transform);
				g.cellWidth = lWidth;
				g.cellHeight = lHeight;
				lNumInRow = 0;
			}
			
			// get prefab to populate
			if(gg == null)
			{
				// The first item reuses the instance created for measuring; gg is nulled after
				// each attach, so every later item gets a new instance.
				gg = UnityEngine.Object.Instantiate(categoryItemPrefab) as GameObject;
				temp = gg.GetComponent<UIWidget>();
			}

			//set item size
			temp.width = lCellWidth;
			temp.height = lCellHeight;

			// Texture or Sprite
			if (latestPrize.m_atlasSprite.Contains("Icon_Chip_"))
			{
				// Chip icons then have their sprite replaced by the current character's token
				// graphic.
				UISprite tempSprite = Transform_FindInChildren.FindInChildren(gg.transform, "Sprite").GetComponent<UISprite>();
				tempSprite.atlas = latestPrize.m_atlas;
				tempSprite.spriteName = latestPrize.m_atlasSprite;
                UI.Instance.SetSprite(tempSprite, CharacterManager.Instance.TokenGraphicName);

			}
			else
			{
				UISprite tempSprite = Transform_FindInChildren.FindInChildren(gg.transform, "Sprite").GetComponent<UISprite>();
				tempSprite.atlas = latestPrize.m_atlas;
				tempSprite.spriteName = latestPrize.m_atlasSprite;
			}

			// Determine the localisation phrase to use.
			// Need to do this on a per-prize basis, so that rewards that do not support plural can be separated.
			string lPhrase = string.Format(LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize")
				, latestPrize.quantityMax
				, LocalisationManager.Instance.GetLocalisationPlural(latestPrize.m_Id, latestPrize.quantityMax));

			// The phrase inserts the quantity and the plural form matching it.
			gg.GetComponentInChildren< UILabel >( ).text = lPhrase;

			//add to grid
			Generic.ObjectAttach(gg.transform, g.transform);
			lNumInRow++;
			
			//create new gg object
			gg = null;
		}
		
		//reposition to fit as needed
		g.maxPerLine = lNumInRow;
		// Setting the last row's per-line limit to its item count lays a short final row out by
		// its own count; the outer grid is repositioned after the rows.
		g.repositionNow = true;
		grid.repositionNow = true;
	}

}
