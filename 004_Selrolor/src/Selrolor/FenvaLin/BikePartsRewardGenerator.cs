/*
 * Produces random bike-part rewards and turns them into inventory items. GenerateBikePartsReward
 * rolls one part type per unit and tallies how many of each type came up. AddToItemsCollection
 * then maps each tallied type to the database item at the shared reward level from
 * GetBikePartLevel and adds its count to the given collection.
 */
using System;
using System.Collections.Generic;
using Selrolor.ComponentModel;
using UnityEngine;

namespace Selrolor.FenvaLin
{
    public static class BikePartsRewardGenerator
    {
        /// <summary>
        /// Each of the MaxNumberOfBikeParts iterations rolls one type uniformly and adds one to its
        /// tally, so the counts always sum to the argument. For example, 3 might give FRAME=2 and
        /// WHEEL=1, and 0 yields an empty dictionary.
        /// </summary>
        public static Dictionary<BikePartType, uint> GenerateBikePartsReward(uint MaxNumberOfBikeParts)
        {
            Dictionary<BikePartType, uint> result = new Dictionary<BikePartType, uint>();

            for (long i = 0; i < MaxNumberOfBikeParts; i++)
            {
                // The integer overload of Random.Range excludes its upper bound, so the index runs
                // from 0 to the number of enum names minus one. The cast relies on the enum's
                // values being exactly that range.
                BikePartType theType = (BikePartType)UnityEngine.Random.Range(0, Enum.GetNames(typeof(BikePartType)).Length);
                
                if (result.ContainsKey(theType))
                {
                    result[theType]++;
                }
                else
                {
                    result.Add(theType, 1);
                }
            }

            return result;
        }

        public static void AddToItemsCollection(ref Selrolor.Belvinia.Entities.ItemsCollection itemsCollection, Dictionary<BikePartType, uint> bikeParts)
        {
            Dictionary<BikePartType, uint>.Enumerator dictionaryEnumerator = bikeParts.GetEnumerator();
            // The level is read once and used for every type. The item lists are indexed from
            // zero, so level 1 selects element 0; level 0 or a level past a list's end has no
            // valid element. A type with no case below is skipped.
            int level = BikePartsRewardGenerator.GetBikePartLevel();

            while (dictionaryEnumerator.MoveNext())
            {
                switch (dictionaryEnumerator.Current.Key)
                {
                    case BikePartType.FRAME: itemsCollection.Add(Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Frames[level - 1].label, dictionaryEnumerator.Current.Value);
                        break;
                    case BikePartType.HANDLEBAR: itemsCollection.Add(Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Handlebars[level - 1].label, dictionaryEnumerator.Current.Value);
                        break;
                    case BikePartType.PEDAL: itemsCollection.Add(Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Pedals[level - 1].label, dictionaryEnumerator.Current.Value);
                        break;
                    case BikePartType.SHIFTER: itemsCollection.Add(Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Shifters[level - 1].label, dictionaryEnumerator.Current.Value);
                        break;
                    case BikePartType.WHEEL: itemsCollection.Add(Singleton<global::FenvaLin.ResourcesManagement.ItemDatabase>.Instance.I_Wheels[level - 1].label, dictionaryEnumerator.Current.Value);
                        break;
                }
            }
        }

        public static int GetBikePartLevel()
        {
            return BikeManager.GetDefaultBikePartsRewardLevel();
        }
    }
}
