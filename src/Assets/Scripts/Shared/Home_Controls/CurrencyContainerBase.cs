using UnityEngine;

//This script handles the set up of a currency container that will idle count to the new user's amount of currency
public abstract class CurrencyContainerBase : MonoBehaviour
{
    [Header("-UI Connections-")]
    public UILabel m_coins;                //The UILabel that will display the amount of in game currency the user has.
    
    [Header("-Misc-")]
    public bool m_updateValuesEveryFrame = false;
    
    private const float CoinIncrementTime = 2.0f;
    
    private int _currentCoins;
    
    private int _startCoins;
    
    private int _coinsTarget;
    
    private float _timeRemain;

    protected abstract string m_CurrencyName
    {
        get;
    }
    
    //----------Method for access shop button callback
    public abstract void AddCoinsCallback();
    
    //----------MonoBehavior Methods
    public void OnEnable()
    {
        UpdateValues();
    }
    
    public void Update()
    {
        if (m_updateValuesEveryFrame)
        {
            // In this mode the label reads the stored balance each frame and no count-up tween
            // runs.
            UpdateValues();
        }
        else
        {
            if (_timeRemain > 0.0f)
            {
                _timeRemain -= Time.deltaTime;
                // Counts from the start to the target over CoinIncrementTime: from 100 to 300 with
                // 0.5 s gone it shows 150. The int cast truncates.
                _currentCoins = (int)Mathf.Lerp(_startCoins, _coinsTarget, (CoinIncrementTime - _timeRemain) / CoinIncrementTime);
                m_coins.text = _currentCoins.ToString();

                if (_timeRemain <= 0.0f)
                {
                    _currentCoins = _coinsTarget;
                    _timeRemain = 0.0f;
                }
            }
        }
    }
    
    //----------Update the UILabels with the values assigned to them via user's data
    private void UpdateValues()
    {
        int lCurrency = 0;

        SingletonMonoBehaviour<User>.Instance.GetSetting(m_CurrencyName, out lCurrency);

        _currentCoins = lCurrency;

        _coinsTarget = lCurrency;
        
        m_coins.text = lCurrency.ToString();
    }

    public void IncrementCoinCount(int i)
    {
        _timeRemain = CoinIncrementTime;
        // Calls stack onto the target, and each one restarts the two-second count from the number
        // currently shown.
        _coinsTarget += i;
        _startCoins = _currentCoins;
    }
}
