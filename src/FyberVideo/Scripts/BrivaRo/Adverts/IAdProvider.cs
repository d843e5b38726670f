// The maker's BrivaRo adverts: an advert network, as the ad sectors use it.
using System;
using System.Collections.Generic;

namespace BrivaRo.Adverts
{
    public interface IAdProvider
    {
        string getName();

        void init(Dictionary<string, object> pConfig);

        bool isAvailable(FFAdSector.AdType pType);

        void showAd(FFAdSector.AdType pType, Action<AdvertDisplayResult> pCallback);
    }
}
