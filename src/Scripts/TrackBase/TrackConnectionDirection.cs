// Which end of a track a connection point sits on.
public enum TrackConnectionDirection
{
    Input,
    Output
}
