/*
 * Main shop screen: a radial wheel of tab buttons picks which tab the store window shows, and
 * several public entry points drive the purchase tutorial. Showing sets up the wheel on the next
 * frame, then restores the last tab or centers on a target button, which defaults to boosts.
 * Spinning the wheel closes the window; once the spring settles, the centered button's name
 * without "Button" is parsed into a tab and the window reopens, with m_MenuTransition linking
 * these callbacks. Hiding clears the target tab, resets the store location and runs a one-shot
 * hide callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;

public class ShopPage : ShopBaseSingleton<ShopPage>
{
	[Header("Global")]
	public GameObject[] buyMoreButtons;
	public FFGridWrap m_RadialGrid;
	public FFWindow m_Window;
	/// <summary>
	/// Set by SpringToMysteryBox and consumed by the next grid reposition that finds a mystery box
	/// tile; cleared on disable so a pending request does not carry over.
	/// </summary>
	bool springToMysetryBox = false;
	/// <summary>
	/// True from the moment the wheel starts moving and the window closes until the spring finishes
	/// and the new tab opens.
	/// </summary>
	bool m_MenuTransition = false;
	/// <summary>
	/// Button name for the wheel to center on next time the menu appears; null falls back to
	/// "BoostsButton".
	/// </summary>
	string m_TargetTab;
	Action m_OnHideCallback;
	SpringPanel originalSpring;
	SpringPanel cloneSpring;

	protected override string m_ScreenName { get { return "Shop"; } }
	
	void Awake()
	{
		m_RadialGrid.m_OnScreenItems = 1;
		m_storeGrid.onReposition += OnTableRepositioned;
	}

	public void OnDisable()
	{
		springToMysetryBox = false;
	}
	
	public override void ShowMenu()
	{
		base.ShowMenu();

		UiInstance.DisplayPanel("Shop Window",true);
		UiInstance.DisplayPanel("Shop Menu",true);
	}

	public void ShowMenuOnTab( ETabs lTab )
	{
		ShowMenu();

		// Cleared first so that any tab other than Shop falls back to the default button when
		// ShowMenu_InvokeNextFrame reads it.
		m_TargetTab = null;
		
		if( lTab == ETabs.Shop)
		{
			m_TargetTab = "ShopButton";
		}
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();

		m_RadialGrid.Init();
		m_RadialGrid.CenterOnChildCallback((SpringPanel.OnFinished)Radial_OnFinishCallback,Radial_OnCenterCallback);
		m_RadialGrid.DragCallback(Radial_DragCallback,Radial_DragFinishCallback);
		m_RadialGrid.ResetPosition();
		
		// The restore path reselects the previous tab and returns early, so the store location
		// below is not set on that path.
		if(m_RestorePanel==true)
		{
			m_RestorePanel = false;
			SelectTab(m_CurrentTab);
			return;
		}
		else
		if(SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList == null)
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
				SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( LocalisationEnum.Error_Title.ToString() ),
				SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( LocalisationEnum.Error_NoStoreData.ToString() ),
				null, null );
		}
		else
		{
			
			//Radial menu must restart!
			m_CurrentTab = ETabs.None;
			// Setting m_CurrentTab to None makes Radial_OnCenterCallback see a different tab, so
			// centering always starts a transition. Example: m_TargetTab "ShopButton" centers on
			// that button; null centers on "BoostsButton".
			m_RadialGrid.CenterOnChild( m_TargetTab ?? "BoostsButton" );
		}
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Menu_Store;
	}

	public override void HideMenu()
	{
		m_TargetTab = null;
		
		UiInstance.DisplayPanel("Shop Window",false);
		UiInstance.DisplayPanel("Shop Menu",false);

		base.HideMenu();

		//Hack to ensure it's set!
		SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = SingletonMonoBehaviour<UI>.Instance.ExitApplicationCallback;
		SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
		
		// Cleared after it runs, so a callback fires for one hide only.
		if(m_OnHideCallback != null)
		{
			m_OnHideCallback();
			m_OnHideCallback = null;
		}
	}
	
	public void SetOnHideCallback( Action lCallback )
	{
		m_OnHideCallback = lCallback;
	}
	

	#region Radial Menu

	string m_NextTab = "";

	void Radial_OnCenterCallback( GameObject lGo )
	{
		// Example: a centered object named "BoostsButton" gives "Boosts", which is compared with
		// m_CurrentTab's name and later parsed case-insensitively into ETabs.
		m_NextTab = lGo.name.Replace("Button","");
		if( m_CurrentTab.ToString() != m_NextTab && !m_MenuTransition)
		{
			Radial_DragCallback();
		}
	}


	void Radial_OnFinishCallback()
	{
		// Does nothing unless a transition is in progress, so a spring that settles without one
		// leaves the tab alone.
		if( m_MenuTransition )
		{
			// Enum.Parse throws if the button name minus "Button" is not an ETabs name.
			SelectTab((ETabs)Enum.Parse(typeof(ETabs),m_NextTab,true));

			m_Window.OpenWindow();
			m_MenuTransition=false;

		}
	}

	void Radial_DragCallback()
	{
		// The guard closes the window only once per transition, however many drag events arrive.
		if( !m_MenuTransition )
		{
			m_MenuTransition=true;
			m_Window.CloseWindow();
			
		}
	}

	void Radial_DragFinishCallback()
	{
	}

	#endregion

	void OnTableRepositioned()
	{
		// Scans the grid children in order and stops at the first tile whose item name starts with
		// "MysteryBox_"; the flag is cleared only when such a tile is found, so a reposition
		// without one leaves the request pending.
		if(springToMysetryBox)
		{
			UIScrollView tScrollView = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
			for(int i = 0; i < m_storeGrid.transform.childCount; i++)
			{
				StoreItemTile storeTile = m_storeGrid.transform.GetChild(i).GetComponent<StoreItemTile>();
				if(storeTile != null && storeTile.StoreItem != null && storeTile.StoreItem.Name.StartsWith("MysteryBox_"))
				{
	                tScrollView.transform.GetChild(0).GetComponent<UICenterOnChild>().enabled = true;

					this.InvokeFF("ScrollToItemDelayed", 0.3f, storeTile);
					springToMysetryBox = false;
					
					break;
				}
			}
		}
	}

	protected override void OnTabSelected(ETabs lTab)
	{
		base.OnTabSelected(lTab);
		
		if( lTab == ETabs.Shop)
		{
			// Skipped while a purchase tutorial is active and not yet complete.
			if(!UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialActive() || UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
			{
				//Wait 1 frame for the tiles to initialize (they need to display their item first)
				StartCoroutine( _FocusOnTileNextFrame(4) );
			}
		}
	}
	
	/// <summary>
	/// Index 4 from OnTabSelected is used only if at least five tiles are active; otherwise nothing
	/// scrolls.
	/// </summary>
	IEnumerator _FocusOnTileNextFrame( int lTileIndex )
	{
		yield return null;
		
		StoreItemTile[] tTiles = GetActiveTiles();
		if( lTileIndex >= 0
		 && lTileIndex < tTiles.Length )
		{
			ScrollToItemDelayed( GetActiveTiles()[lTileIndex] );
		}
	}
	
	/// <summary>
	/// Each call subscribes SpringToMysteryBoxComplete to the centering component, which
	/// unsubscribes itself and disables centering once the move finishes.
	/// </summary>
	public void ScrollToItemDelayed(StoreItemTile data)
	{
		UIScrollView tScrollView = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
		
		tScrollView.GetComponent<SpringPanel>().enabled=true;
        UICenterOnChild centeringComponent = tScrollView.transform.GetChild(0).GetComponent<UICenterOnChild>();
		centeringComponent.CenterOn( data.transform );
		centeringComponent.onFinished += SpringToMysteryBoxComplete;
	}
	
	private void SpringToMysteryBoxComplete()
	{
        UICenterOnChild centeringComponent = m_storeGrid.transform.parent.GetComponent<UIScrollView>().transform.GetChild(0).GetComponent<UICenterOnChild>();
		centeringComponent.onFinished -= SpringToMysteryBoxComplete;
		centeringComponent.enabled = false;
	}
	
	public void SpringToMysteryBox()
	{
		springToMysetryBox = true;
	}

	protected override void SelectTab(ETabs tab, bool settingDefault = false, bool forceRebuild = false)
	{
		base.SelectTab( tab, settingDefault, forceRebuild );
	}
			
    /// <summary>
    /// Jumps straight to the Shop tab: the window opens directly and m_MenuTransition is cleared,
    /// so a later spring finish does not switch tabs again.
    /// </summary>
    public void TutorialPurchaseStart()
    {
        m_RadialGrid.CenterOnChild("ShopButton");
        SelectTab(ShopBase.ETabs.Shop);
        m_Window.OpenWindow();
        m_MenuTransition = false;
        
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        RemoveDragScrollView();
    }
    
    /// <summary>
    /// Like TutorialPurchaseStart but for Boosts; the tutorial clone's top button is wired to
    /// advance the tutorial and toggle the tile, and drag scrolling is removed half a second later
    /// through Tutorial2PurchaseDelayHack.
    /// </summary>
    public void Tutorial2PurchaseStart()
    {
        m_RadialGrid.CenterOnChild("BoostsButton");
        SelectTab(ShopBase.ETabs.Boosts);
        m_Window.OpenWindow();
        m_MenuTransition = false;
        
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        StoreItemTile tTile = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponent<StoreItemTile>();
        UIButton tButton = tTile.transform.FindInChildren("TopContent").GetComponent<UIButton>();
        tButton.onClick.Add( new EventDelegate( UISingletonScreen<PurchaseTutorial>.Instance, "NextStep" ) );
        tButton.onClick.Add( new EventDelegate( tTile, "Toggle" ) );

        Invoke( "Tutorial2PurchaseDelayHack", 0.5f );
    }
    
    public void OpenPanelAndRemoveDragScrollView()
    {
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        StoreItemTile tTile = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponent<StoreItemTile>();
        // Toggle flips the open state, so it is called only when the tile is closed.
        if(!tTile.IsOpen)
        {
            tTile.Toggle();
        }
        
        RemoveDragScrollView();
    }
    
    public void Tutorial2PurchaseDelayHack()
    {
    	RemoveDragScrollView();
    }
    
    public void Tutorial3PurchaseStart()
    {
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        StoreItemTile tTile = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponent<StoreItemTile>();
        UIButton tButton = tTile.transform.FindInChildren("TopContent").GetComponent<UIButton>();
        tButton.onClick.Add( new EventDelegate( UISingletonScreen<PurchaseTutorial>.Instance, "NextStep" ) );
        tButton.onClick.Add( new EventDelegate( tTile, "Toggle" ) );
        RemoveDragScrollView();
    }
    
	/// <summary>
	/// Destroys every UIDragScrollView under the tutorial clone so dragging it no longer scrolls
	/// the list, then has the tutorial scroll to its item.
	/// </summary>
	public void RemoveDragScrollView()
	{
		foreach(UnityEngine.Component drag in UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentsInChildren<UIDragScrollView>())
		{
			Destroy(drag);
		}
		UISingletonScreen<PurchaseTutorial>.Instance.ScrollToItem();
	}
	
	/// <summary>
	/// Moves the blackout object under the current step's highlighted object and gives it the same
	/// layer; SwipeWheelLogicTick later moves it back under the tutorial screen.
	/// </summary>
	public void SwipeWheelStart()
	{
		UISingletonScreen<PurchaseTutorial>.Instance.tapInstruction.gameObject.SetActive( false );
		
		PurchaseTutorial.TutorialStep tStep = UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep();
		tStep.highlightedObjectRef.GetGameObject( tStep.panel.transform ).SetActive( true );

		UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive( false );
		UISingletonScreen<PurchaseTutorial>.Instance.original = tStep.highlightedObjectRef.GetGameObject( tStep.panel.transform );

		if(UISingletonScreen<PurchaseTutorial>.Instance.original != null)
		{
			GameObject go = UISingletonScreen<PurchaseTutorial>.Instance.original;
			Generic.ObjectAttach( UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, go.transform );
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = go.layer;
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive( true );
		}
	}
	
	public void SwipeWheelLogicTick()
	{
		// Does nothing until the wheel has landed on Boosts; then it restores the blackout under
		// the tutorial screen and advances the tutorial.
		if(m_CurrentTab == ETabs.Boosts)
		{
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive( false );
			Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform,UISingletonScreen<PurchaseTutorial>.Instance.transform);
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
			UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive( true );
			UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
		}
	}
	
	public void UpgradeButtonTapped()
	{
		// Takes the first ExpandableLayout under the highlighted object, inactive ones included,
		// and raises its upgrade level by one, for example from 2 to 3.
		ExpandableLayout tBoost = UISingletonScreen<PurchaseTutorial>.Instance.original.GetComponentsInChildren<ExpandableLayout>(true)[0];
		tBoost.SetUpgradeLevel(true,tBoost.GetUpgradeLevel()+1);
		UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
	}

	/// <summary>
	/// Returns the first enabled "BoostIAP" item that the user has not bought and that is neither
	/// "SkateboardPack" nor "DoubleCoins"; returns null if the store front is missing or no item
	/// qualifies.
	/// </summary>
	internal StoreItem GetActiveIAPPack()
	{
		StoreFront tFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront( "BoostIAP" );
		if(tFront != null)
		{
			for (int i = 0; i < tFront.Items.Length; i++)
			{
				if(tFront.Items[i].ItemEnabled)
				{
					if(SingletonMonoBehaviour<User>.Instance.CheckPurchase(tFront.Items[i].ItemId)==false && tFront.Items[i].Name != "SkateboardPack" && tFront.Items[i].Name != "DoubleCoins") 
					{
						return tFront.Items[i];
					}
				}	
			}
		}
		
		return null;
	}
}
