// Replacement for the part of the game's LaneWalkerTrackViewBaseV2 that the first commit lacks: the model hooks that
// each lane walker (a runner, a train) fills in; the base walker itself has no models.
public partial class LaneWalkerTrackViewBaseV2
{
    /// <summary>
    /// Reports false here, matching TakeModels and ReturnModels, which do nothing at this level;
    /// overrides should keep all three in step.
    /// </summary>
    public virtual bool HasModels
    {
        get { return false; }
    }

    public virtual void TakeModels()
    {
    }

    public virtual void ReturnModels()
    {
    }

    protected virtual void SetModelsActive(bool active)
    {
    }

    // Places the model (or its collision) pCurrentCurveDistance along pCurrentCurve, pTotalDistanceTravelled into its walk.
    protected virtual void UpdateModelPosition(UpdateType pUpdate, float pTotalDistanceTravelled, float pCurrentCurveDistance, TrackRefSpline pCurrentCurve, float pScaleZ = 1.0f)
    {
    }
}
