/*
 * A serializable ScriptableObject, created from the asset menu, that holds a custom start's city,
 * district names, vehicle lists, story module, starting money and progress data.
 */
using com.drarezo.operator112.gamelogic;
using System;
using UnityEngine;


namespace com.drarezo.operator112.gameStates.startGame
{
    [Serializable]
    [CreateAssetMenu(fileName = "CustomStartData", menuName = "ScriptableObjects/CustomStartData")]
    public class CustomStartData : ScriptableObject
    {
        public string cityName, storyModule;
        public string[] cityDistricts, unlockedVehicles, startingVehicles;
        public int money;

        public ProgressData progressData;
    }
}
