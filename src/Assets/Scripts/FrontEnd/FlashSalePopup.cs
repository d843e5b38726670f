/*
 * A sale popup that, while active, runs the base update and then writes the time left until
 * _targetTime, measured against FuzzNetTime.UtcNow, into TimeLeft each frame.
 */
using UnityEngine;

public class FlashSalePopup : SalePopupBase<FlashSalePopup>
{
	#region -= Overrides =-
	protected override string m_ScreenName {get{return "FlashSale";}}
	[Header("Flash Sale Variables")]
	public UILabel TimeLeft;
	public override void Update ()
	{
		if(!IsScreenActive)
			return;
		base.Update ();
		TimeLeft.text = GetTimeRemainString();
	}

	public string GetTimeRemainString()
	{
		return (_targetTime - FuzzNetTime.UtcNow).ToReadableString();
	}
	#endregion
}
