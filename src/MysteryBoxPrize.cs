using System.Collections.Generic;
using EvneDor;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
    /// <summary>
    /// A prize that the mystery box can give.
    /// </summary>
    public class MysteryBoxPrize : FuzzNetObject
    {
        /// <summary>The mystery box prize key</summary>
        public string prizeName;
        /// <summary>The chance of winning</summary>
        public double probability;
        /// <summary>Min quantity</summary>
        public int quantityMin;
        /// <summary>Max quantity</summary>
        public int quantityMax;

        /// <summary>
        /// Serialises the fields of this object.
        /// </summary>
        /// <param name="json">The JSON dictionary to serialise to.</param>
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            // The string is this class's full name; keep it in step if the class is renamed or
            // moved.
            json[ "$classname" ]    = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize";
            json[ "prizeName" ]     = prizeName;
            json[ "probability" ]   = probability;
            json[ "quantityMin" ]   = quantityMin;
            json[ "quantityMax" ]   = quantityMax;
        }

        /// <summary>
        /// Deserialises this object from JSON.
        /// </summary>
        /// <param name="json"></param>
        public override void Deserialise( Dictionary<string, object> json )
        {
            // Fields are copied as given; no check here that probability lies in 0..1 or that
            // quantityMin is at most quantityMax.
            prizeName   = SafeDeserialisation.GetValueOrDefault<string>( json, "prizeName" );
            probability = SafeDeserialisation.GetValueOrDefault<double>( json, "probability" );
            // Quantities arrive as long and are narrowed; a value of 2147483648 would wrap to
            // -2147483648.
            quantityMin = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "quantityMin" );
            quantityMax = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "quantityMax" );
            base.Deserialise( json );
        }
    }
}
