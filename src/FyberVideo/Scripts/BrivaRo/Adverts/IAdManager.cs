// The maker's BrivaRo adverts: the manager that shows the adverts of the named sectors.
using System;

namespace BrivaRo.Adverts
{
    public interface IAdManager
    {
        void handleActiveStateChange(bool pPaused);

        bool isAdSectorAvailable(string pSectorName);

        void showAd(string pSectorName, Action<AdvertDisplayResult> pCallback);
    }
}
