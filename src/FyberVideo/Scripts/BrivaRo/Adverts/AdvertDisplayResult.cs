// The maker's BrivaRo adverts: how the showing of an advert ended.
namespace BrivaRo.Adverts
{
    public enum AdvertDisplayResult
    {
        Failed,
        NotReady,
        Success,
        Complete,
        AdvertDisplayResultSuccess = Success
    }
}
