/*
 * Cycles the menu's selected car left or right, wrapping at either end, switches which car model
 * is active and refreshes the bottom bar. UpdateLockedButtonCarText shows a buy prompt and
 * disables the lock-sensitive buttons when the newly selected car is locked, and restores them
 * otherwise. The click handlers write GameContext.selectedCar before that refresh, because the
 * refresh reads it.
 */
using UnityEngine;

public class CarScroller : MonoBehaviour {

	public SpriteText m_CarsButton;
	public UIButton m_LeftButton;
	public UIButton m_RightButton;
	public UIButton m_ArrowBar;
	public UIButton[] m_DisabledBtnOnLock;
	public RootMenu m_RootMenu;
	public BottomBar m_BottomBar;

	private int m_nCarCount;
	
	void Start ()
	{
		// The car count is read once here, and the wrap arithmetic in both scroll handlers depends
		// on it.
		m_nCarCount = AssetHolder.get().GetCarCount();
		m_LeftButton.SetValueChangedDelegate(ScrollLeftClicked);
		m_RightButton.SetValueChangedDelegate(ScrollRightClicked);		
	}

	public void UpdateLockedButtonCarText()
	{
		GameContext context = GameSingleton.Instance.context;
		if (!context.IsCarUnlocked(context.selectedCar))
		{							
			m_BottomBar.m_TextBar.SetText(lwLangManager.GetInstance().GetString("str_menu_buycar"));
			m_BottomBar.m_TextBar.SetVisible(true);
			MeshRenderer[] meshRenderers =  m_BottomBar.m_TextBar.transform.GetComponentsInChildren<MeshRenderer>();
			
			foreach (MeshRenderer meshRenderer in meshRenderers)
			{
				// Renderers tagged BarBottom are hidden while the buy text is showing and enabled
				// again when it is hidden.
				if (meshRenderer.CompareTag("BarBottom"))
				{
					meshRenderer.enabled = false;
				}
			}
			
			foreach (UIButton UiButton in m_DisabledBtnOnLock)
			{
				UiButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
		}
		else
		{
			m_BottomBar.m_TextBar.SetText(lwLangManager.GetInstance().GetString("str_none"));
			m_BottomBar.m_TextBar.SetVisible(false);
			foreach (MeshRenderer meshRenderer in m_BottomBar.m_TextBar.transform.GetComponentsInChildren<MeshRenderer>())
			{
				if (meshRenderer.CompareTag("BarBottom"))
				{
					meshRenderer.enabled = true;
				}
			}
			foreach (UIButton UiButton in m_DisabledBtnOnLock)
			{
				UiButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}			
		}
		
		// The label key ends with the car index, so selected car 2 reads "str_menu_car2".
		m_CarsButton.Text = lwLangManager.GetInstance().GetString("str_menu_car" + context.selectedCar);		
	}
	
	public void ScrollLeftClicked(IUIObject obj)
	{
		GameContext context = GameSingleton.Instance.context;
		int nNewSel = context.selectedCar;
		// The old model is deactivated before the index changes, because it is found through that
		// index.
		m_RootMenu.m_PlayerCars[nNewSel].SetActiveRecursively(false);
		// Wraps around: with 5 cars, index 0 goes to 4; any other index steps down by one.
		nNewSel = (nNewSel == 0) ? m_nCarCount - 1 : nNewSel - 1;
		context.selectedCar = nNewSel;
		UpdateLockedButtonCarText();
		m_RootMenu.m_PlayerCars[nNewSel].SetActiveRecursively(true);

		// Refreshes the new car's customization after it has been activated.
		m_RootMenu.m_PlayerCars[nNewSel].GetComponent<lwCar_Custom>().UpdateCustom();

		

		// Hides the bottom bar before rebuilding its car buttons for the new selection.
		m_BottomBar.SetVisible(false);
		m_BottomBar.UpdateCarButtons();
	}

	public void ScrollRightClicked(IUIObject obj)
	{
		GameContext context = GameSingleton.Instance.context;
		int nNewSel = context.selectedCar;
		m_RootMenu.m_PlayerCars[nNewSel].SetActiveRecursively(false);
		// Wraps around: with 5 cars, index 4 goes to 0.
		nNewSel = (nNewSel == m_nCarCount - 1) ? 0 : nNewSel + 1;
		context.selectedCar = nNewSel;		
		UpdateLockedButtonCarText();
		
		m_RootMenu.m_PlayerCars[nNewSel].SetActiveRecursively(true);
		m_RootMenu.m_PlayerCars[nNewSel].GetComponent<lwCar_Custom>().UpdateCustom();
		
		m_BottomBar.SetVisible(false);
		m_BottomBar.UpdateCarButtons();
	}
	
}
