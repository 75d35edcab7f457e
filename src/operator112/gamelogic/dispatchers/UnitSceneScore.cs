/*
 * Holds one scored dispatch option for a unit: either heading to a scene or a scene-less order
 * such as returning to base. The Init overloads overwrite every field and return the same object,
 * so an instance can be refilled and chained. Copy makes a field-by-field clone. Equals and
 * GetHashCode treat GO_TO_SCENE and GO_TO_SCENE_AND_WAIT as the same order, so options that differ
 * only by waiting collapse to one key in hash sets and dictionaries.
 */
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.units;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace com.drarezo.operator112.gamelogic.dispatchers
{
    public class UnitSceneScore
    {
        public UnitSceneScore()
        {
        }

        /// <summary>
        /// Used only by Copy. Unit and Scene are copied as references, so the clone points at the
        /// same objects.
        /// </summary>
        private UnitSceneScore(UnitSceneScore original)
        {
            this.Unit = original.Unit;
            this.Scene = original.Scene;
            this.Order = original.Order;
            this.Score = original.Score;
            this.Failed = original.Failed;
        }

        public Unit Unit { get; private set; }

        public Scene Scene { get; private set; }

        public OrderType Order { get; private set; }

        public float Score { get; set; }

        public bool Failed { get; set; }

        /// <summary>
        /// Resets Failed so a reused instance carries no earlier result. A unit from another
        /// district gets a 25% penalty, e.g. 8 becomes 6. The penalty applies only when both
        /// districts are known and differ.
        /// </summary>
        public UnitSceneScore Init(Unit unit, Scene scene, float score)
        {
            this.Unit = unit;
            this.Scene = scene;
            this.Order = OrderType.GO_TO_SCENE;
            this.Score = score;
            if (unit.District != null && scene.MyDistrict != null && unit.District != scene.MyDistrict)
            {
                Score *= 0.75f;
            }
            this.Failed = false;
            return this;
        }

        /// <summary>
        /// The scene-less variant: Scene is null and no district penalty is applied.
        /// </summary>
        public UnitSceneScore Init(Unit unit, OrderType orderType, float score)
        {
            this.Unit = unit;
            this.Scene = null;
            this.Order = orderType;
            this.Score = score;
            this.Failed = false;
            return this;
        }

        /// <summary>
        /// Changes only the order, and the score stays as it was computed.
        /// </summary>
        public void ChangeOrder(OrderType orderType)
        {
            this.Order = orderType;
        }

        public UnitSceneScore Copy()
        {
            UnitSceneScore unitSceneScore = new UnitSceneScore(this);
            return unitSceneScore;
        }

        /// <summary>
        /// Builds a readable key from the squad name, e.g. "Squad___SceneName" for a plain scene
        /// order. Scene orders read the scene's incident name.
        /// </summary>
        public override string ToString()
        {
            switch (this.Order)
            {
                case OrderType.GO_TO_SCENE:
                    {
                        return this.Unit.Squad.Name + "___" + this.Scene.IncidentScene.Name;
                    }
                case OrderType.GO_TO_ASSIGNED_POS:
                    {
                        return this.Unit.Squad.Name + "___ASSIGNED_POS";
                    }
                case OrderType.GO_TO_BASE:
                    {
                        return this.Unit.Squad.Name + "___BASE";
                    }
                case OrderType.GO_TO_SCENE_AND_WAIT:
                    {
                        return this.Unit.Squad.Name + "___GO_AND_WAIT___" + this.Scene.IncidentScene.Name;
                    }
            }
            return this.Unit.Squad.Name + "___UNKNOWN";
        }

        public override bool Equals(object obj)
        {
            UnitSceneScore other = obj as UnitSceneScore;
            // Score and Failed play no part in equality. Unit and Scene use their default
            // equality, and the orders match if they are identical or are both scene orders.
            return other != null
                && EqualityComparer<Unit>.Default.Equals(this.Unit, other.Unit)
                && EqualityComparer<Scene>.Default.Equals(this.Scene, other.Scene)
                && (this.Order == other.Order
                    || ((this.Order == OrderType.GO_TO_SCENE || this.Order == OrderType.GO_TO_SCENE_AND_WAIT)
                        && (other.Order == OrderType.GO_TO_SCENE || other.Order == OrderType.GO_TO_SCENE_AND_WAIT)));
        }

        /// <summary>
        /// Order is part of the hash, with the two scene orders hashed alike because Equals treats
        /// them as equal.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 831968569;
            // EqualityComparer<T>.Default hashes null as 0, so scene-less options still hash
            // without throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<Unit>.Default.GetHashCode(this.Unit);
            hashCode = hashCode * -1521134295 + EqualityComparer<Scene>.Default.GetHashCode(this.Scene);
            OrderType hashOrder = this.Order == OrderType.GO_TO_SCENE_AND_WAIT ? OrderType.GO_TO_SCENE : this.Order;
            hashCode = hashCode * -1521134295 + hashOrder.GetHashCode();
            return hashCode;
        }

        public enum OrderType
        {
            GO_TO_SCENE,
            GO_TO_ASSIGNED_POS,
            GO_TO_BASE,
            GO_TO_SCENE_AND_WAIT
        }
    }
}
