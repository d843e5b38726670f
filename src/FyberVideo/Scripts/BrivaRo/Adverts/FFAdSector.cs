using System.Collections.Generic;
using BrivaRo.Metrics;
using EvneDor.AdPriority;

namespace BrivaRo.Adverts
{
	/// <summary>
	/// One ad space: the providers it may use and the ad type they are asked to serve.
	/// </summary>
	public class FFAdSector
	{
		public enum AdType
		{
			Unknown = 0,
			Interstitial = 1,
			RewardedVideo = 2,
			OfferWall = 3
		}
		
		public EvneDor.AdPriority.AdPriority.AdSectorMetaData metaData;
		
		public string sectorName { get; private set; }
		public AdType sectorType { get; private set; }

		List<IAdProvider> _providers;

		private FFAdSector() {}
		
		public FFAdSector(string name, AdType type, string[] order, List<IAdProvider> plugins)
		{
			FuzzNetAdManager.DebugLog("Create Ad Sector " + name);
			sectorName = name;
			sectorType = type;
			
			// Only a provider named "fyber" (any case) is taken. It is appended once for each name
			// in order, and the list stays empty if no plugin has that name.
			_providers = new List<IAdProvider>(order.Length);
			for(int i = 0; i < order.Length; ++i)
			{
				for(int j = 0; j < plugins.Count; ++j)
				{
					// post 1.2.0 we no longer support admob, chartboost or unity video so limit the providers used to this.
					if (plugins[j].getName().ToLower().Equals ("fyber")) {
						_providers.Add(plugins[j]);
						break;
					}
				}
			}
			FuzzNetAdManager.DebugLog("Create Ad Sector " + name + " Complete");
		} 
		
		/// <summary>
		/// True when any provider reports an ad of sectorType available.
		/// </summary>
		public bool isReady()
		{
			for(int j = 0; j < _providers.Count; ++j)
			{
				if(_providers[j].isAvailable(sectorType))
				{
					return true;
				}
			}
			return false;
		}
		
		public void showAd(System.Action<AdvertDisplayResult> callback)
		{
			bool shown = false;
			// Providers are tried in list order and only the first available one shows the ad.
			for(int i = 0; i < _providers.Count; ++i)
			{
				if(_providers[i].isAvailable(sectorType))
				{
				    // use metric manager to log that an advert was shown, this removes the need for a
				    // user to subscribe to OnPresentSector.
				    MetricsManager.LogEvent("AdvertShown","" + _providers[i].getName(), new Dictionary<string, object>{{sectorName, 0}});
				    //this is for the newer metrics tracking and does not replace the above.
				    MetricsManager.LogEvent("Adverts", "AdvertShown", new Dictionary<string, object>{{"Network", _providers[i].getName()}, {"Space", sectorName}});
                    
                    FuzzNetAdManager.DebugLog("Shwoing advert with provider: " + _providers[i].getName());
					_providers[i].showAd(sectorType, callback);
					shown = true;
					break;
				}
			}
			
			if(!shown)
			{
                // use metric manager to log that an advert failed to show, this removes the need for a
                // user to subscribe to the OnPresentSector.
                MetricsManager.LogEvent("AdvertFailedToShow","Space" , new Dictionary<string, object>{{sectorName, 0}});
                //this is for the newer metrics tracking and does not replace the above.
                MetricsManager.LogEvent("Adverts", "AdvertFailedToShow", new Dictionary<string, object>{{"Space", sectorName}});
                    
                // With no available provider the callback gets Failed at once, before showAd
                // returns.
                if (callback != null)
                {
                    callback(AdvertDisplayResult.Failed);
                }
			}
		}
	}
}
