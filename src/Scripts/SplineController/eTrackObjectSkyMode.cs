// How a track object takes part in the sky-coin boost.
public enum eTrackObjectSkyMode
{
    NoSky,
    Floor = NoSky,
    SkyPartial,
    SkyComplete
}
