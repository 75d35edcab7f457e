using com.drarezo.worldmaker.data.weather;
using UnityEngine;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// What a duty's weather needs beside the game manager: the manager that, while the
        /// forecast's hour is cold and snowy, buries a moving unit in snow.
        /// </summary>
        static void BuildWeather(GameObject game)
        {
            Child(game, "UnitInSnowManager").AddComponent<UnitInSnowManager>();
        }
    }
}
