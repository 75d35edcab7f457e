/*
 * Three sized horde presets, plus a default that keeps all of HordeConfig's own values.
 */
using System;

namespace com.drarezo.operator112.util
{
    [Serializable]
    public class HordeEventConfig
    {
        /// <summary>
        /// HP rises 17, 50, 100 and dot scale rises 0.75, 1.1, 1.4. Any other HordeConfig fields
        /// keep their defaults.
        /// </summary>
        public HordeConfig howMany1 = new HordeConfig() { baseHordeHP = 17, mainDotScale = 0.75f };
        public HordeConfig howMany2 = new HordeConfig() { baseHordeHP = 50, mainDotScale = 1.1f };
        public HordeConfig howMany3 = new HordeConfig() { baseHordeHP = 100, mainDotScale = 1.4f};
        public HordeConfig defaultHorde = new HordeConfig();
    }
}
