using System.Collections.Generic;
using EvneDor;
using System.Linq;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
    /// <summary>
    /// Response describing the mystery box: whether it is enabled, an ad view cap and the prizes it
    /// can give.
    /// </summary>
    public class MysteryBoxResponse : FuzzNetResponse
    {
        /// <summary>Is the mystery box enabled</summary>
        public bool IsEnabled;
        /// <summary>Max number of adviews</summary>
        public int MaxAdViews;
        /// <summary>Prize List</summary>
        public MysteryBoxPrize[] PrizeList;

        /// <summary>
        /// Serialises the fields of this object.
        /// </summary>
        /// <param name="json">The JSON dictionary to serialise to.</param>
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            // Base first so the class name below replaces any the base wrote.
            base.SerialiseMembers( json );
    
            json[ "$classname" ]    = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse";
            json[ "IsEnabled" ] = IsEnabled;
            json[ "MaxAdViews" ] = MaxAdViews;
            json[ "PrizeList" ] = PrizeList;
        }

        /// <summary>
        /// Deserialises this object from JSON.
        /// </summary>
        /// <param name="json"></param>
        public override void Deserialise( Dictionary<string, object> json )
        {
            IsEnabled = SafeDeserialisation.GetValueOrDefault<bool>( json, "IsEnabled" );
            MaxAdViews = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "MaxAdViews" );
            // The prize list is read as untyped objects, then each element is converted to
            // MysteryBoxPrize.
            PrizeList = EvneDorTools.ConvertArray<MysteryBoxPrize>( SafeDeserialisation.SafelyToArray<object>( SafeDeserialisation.GetValueOrDefault<List<object>>( json, "PrizeList" ) ) );
            
            base.Deserialise( json );
        }
    }
}
