/*
 * Holds the widgets of a pickup indicator. Setting progress fills the bar and turns the dial to
 * match.
 */
using UnityEngine;

public class PickupBar : MonoBehaviour
{
    public UISprite icon;
    [SerializeField] UISprite progressBar;
    public UILabel quantity;

    public TweenPosition tweenPosition;
    public TweenAlpha tweenAlpha;

    float _progress;
    [SerializeField] UIWidget _dialPivot;
    /// <summary>
    /// Sets the fill amount and the dial's z rotation together. A value of 0.25 fills a quarter of
    /// the bar and turns the dial 90° about z.
    /// </summary>
    public float progress
    {
        get { return _progress; }
        set
        {
            _progress = value;
            progressBar.fillAmount = _progress;
            _dialPivot.transform.eulerAngles = new Vector3(0, 0, _progress * 360);
        }
    }
}
