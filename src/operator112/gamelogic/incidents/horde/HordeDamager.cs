/*
 * Expression set as the end action of zombie on-site items, so each evaluation counts one more
 * kill on the owning ZombieSpawnerTask and yields 0.
 */
using System;
using com.drarezo.operator112.gamelogic.expressions;

namespace com.drarezo.operator112.gamelogic.incidents.horde
{
    public class HordeDamager : IExpr
    {
        private IHord horde;
        private ZombieSpawnerTask spawner;

        public HordeDamager(IHord horde, ZombieSpawnerTask spawner)
        {
            this.horde = horde;
            this.spawner = spawner;
        }

        /// <summary>
        /// Ignores the context; its only effect is incrementing the spawner's killed counter, which
        /// SceneEnd later reports.
        /// </summary>
        public object eval(object context)
        {
            this.spawner.killed++;
            return 0;
        }        
        public Type getReturnType(object context)
        {
            throw new NotImplementedException();
        }
        public void verify(object context)
        {            
            
        }
    }
}
