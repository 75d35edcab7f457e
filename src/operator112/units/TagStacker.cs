/*
 * Keeps touching tag objects in doubly linked stacks and eases each tag toward a target set by the
 * tag before it or by its chain's solving scene. A trigger enter appends this stacker's whole
 * chain after the tail of the other tag's chain. A trigger exit rebuilds both sides from the
 * contact graph in collidedObjects, so after a split each chain keeps only tags still touching,
 * directly or through others. UpdateHighlight spreads highlight and solving-scene state along a
 * chain, and Update reads that state each frame to choose an offset. OnDisable replays exits for
 * every current contact before dropping its links.
 */
using com.drarezo.operator112;
using com.drarezo.operator112.gamelogic.incidents;
using com.drarezo.operator112.managers;
using com.drarezo.utilities.extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.drarezo.operator112.units
{
    public class TagStacker : MonoBehaviour
    {
        private const bool VALIDATE = false;

        /// <summary>
        /// Shared by all instances; Start increments it before reading it, so the first stacker to
        /// start gets id 2.
        /// </summary>
        public static int nextID = 1;
        public Transform ObjectToMove;
        public int id;
        public bool IsSelected = false;
        private bool isHighlighted = false;
        /// <summary>
        /// Set by UpdateHighlight on every chain member: true when any member of the chain is
        /// highlighted.
        /// </summary>
        private bool isHighlightInHierarchy = false;
        private Scene solvingScene;
        /// <summary>
        /// Scene picked by UpdateHighlight for the whole chain; in Update a head follows that
        /// scene's tag.
        /// </summary>
        private Scene solveInHierarchy;

        /// <summary>
        /// Chain links: prevStacker points toward the head (bottom) and nextStacker toward the
        /// tail; a head has no prevStacker.
        /// </summary>
        private TagStacker nextStacker;
        private TagStacker prevStacker;

        /// <summary>
        /// Stackers currently overlapping this one; these are the edges of the contact graph that
        /// OnTriggerExit and AddCollided walk.
        /// </summary>
        private HashSet<TagStacker> collidedObjects = new HashSet<TagStacker>();
        /// <summary>
        /// Scratch set that each RebuildStack call clears and reuses instead of allocating a new
        /// set.
        /// </summary>
        private HashSet<TagStacker> collection_PREALLOCATED = new HashSet<TagStacker>();
        /// <summary>
        /// Local position of ObjectToMove captured in Start and restored onto a new head by
        /// RebuildStack.
        /// </summary>
        private Vector3 initialPosition;
        /// <summary>
        /// When true, Update still computes its target but leaves ObjectToMove where it is.
        /// </summary>
        public bool DontUpdatePosition;

        public bool IsHighlighted { get => isHighlighted; set => isHighlighted = value; }
        public Scene SolvingScene
        {
            get
            {
                return solvingScene;
            }
            set
            {
                // Only a real change moves the object, so assigning the same scene again does not
                // snap it.
                if (value != solvingScene)
                {
                    solvingScene = value;
                    
                    // Without a scene the local offset is zeroed first, and the resulting world
                    // position is run through ToVector2WithoutY and ToVector3WithoutY.
                    if (solvingScene == null)
                    {
                        transform.localPosition = Vector3.zero;
                        transform.position = transform.position.ToVector2WithoutY().ToVector3WithoutY();
                    }else
                    {
                        transform.position = solvingScene.transform.position.ToVector2WithoutY().ToVector3WithoutY();
                    }
                    // Either branch ends with the local y forced to 0.
                    transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);

                }
            }
        }

        // Displacements for different states
        private static Vector3 STACK_DISPLACEMENT = new Vector3(0, -0.001f, 0.03f);
        private static Vector3 MOUSEOVER_DISPLACEMENT = new Vector3(0, -0.001f, 0.07f);
        private static Vector3 SELECTION_DISPLACEMENT = new Vector3(0, -0.001f, 0.12f);
        /// <summary>
        /// Same z as MOUSEOVER_DISPLACEMENT; used only when a head follows its chain's solving
        /// scene. Update scales the z of every offset by the camera-height factor.
        /// </summary>
        private static Vector3 SCENE_SOLVE_DISPLACEMENT = new Vector3(0, -0.001f, 0.07f);

        /// <summary>
        /// Appends this stacker's whole chain to the other tag's chain and records the contact;
        /// tags already in one chain are only recorded, since linking them would close a loop.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            TagStacker ts = other.GetComponent<TagStacker>();
            TagStacker top = this;
            if (ts != null)
            {
                // top is this chain's head, so the full chain moves, not just this stacker.
                top = GetBottomStacker();
                //Save the objects that are processed in the collision area to remove them later on collision end
                collidedObjects.Add(ts);

                // AreConnected walks forward only, so it is tried from both ends.
                if (AreConnected(top, ts) || AreConnected(ts, top))
                {
                    return;
                }

                //Stacking in game space
                while (ts.nextStacker != null)
                {
                    ts = ts.nextStacker;
                }

                ts.nextStacker = top;
                top.prevStacker = ts;
            }
        }
       
        /// <summary>
        /// Follows prevStacker to the member with no predecessor; returns this when it already is
        /// the head.
        /// </summary>
        private TagStacker GetBottomStacker()
        {
            TagStacker result = this;

            while(result.prevStacker != null)
            {
                result = result.prevStacker;
            }
            return result;
        }

        /// <summary>
        /// Gets bottm-to-top order
        /// </summary>
        /// <returns></returns>
        private List<TagStacker> GetOrder()
        {
            List<TagStacker> order = new List<TagStacker>();
            TagStacker ts =  GetBottomStacker();

            while (ts.nextStacker != null)
            {
                order.Add(ts);
                ts = ts.nextStacker;
            }

            // The loop stops on the tail without adding it, so it is added here; a lone stacker
            // yields a one-item list.
            order.Add(ts);

            return order;
        }

        /// <summary>
        /// Cleanup all references on stack to prevent mem leaks
        /// </summary>
        void OnDisable()
        {
            Collider collider = GetComponent<Collider>();

            // The exit call runs before the check, so the loop throws on its 102nd pass.
            int breakFuse = 100; //some nasty stuff might happen if there is an infinite loop

            // Each OnTriggerExit call, run on the other tag with this stacker's collider, removes
            // that tag from this set, so the set shrinks by one per pass.
            while (this.collidedObjects.Count > 0)
            {
                this.collidedObjects.First().OnTriggerExit(collider);
                if(breakFuse-- < 0)
                {
                    throw new System.Exception("Fuse broke");
                }
            }
            this.collidedObjects.Clear();

            // Links are cut only after the replayed exits have rebuilt the chains around this
            // stacker.
            prevStacker = null;
            nextStacker = null;
            IsSelected = false;
            IsHighlighted = false;
            isHighlightInHierarchy = false;
        }

        /// <summary>
        /// Splits a chain when a contact ends: each side of the contact relinks only the members it
        /// can still reach through collidedObjects, keeping their old bottom-to-top order.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            TagStacker ts = other.GetComponent<TagStacker>();

            if (ts != null)
            {
                // The order is read while the links still describe the joined chain, before the
                // contact edge is removed.
                List<TagStacker> order = GetOrder();
                this.collidedObjects.Remove(ts);
                ts.collidedObjects.Remove(this);

                this.RebuildStack(order);
                this.UpdateHighlight();

                ts.RebuildStack(order);
                ts.UpdateHighlight();
            }
        }

        /// <summary>
        /// Depth-first fill of every stacker reachable through collidedObjects; the Contains check
        /// stops revisits, so loops in the contact graph end.
        /// </summary>
        private void AddCollided(HashSet<TagStacker> collection)
        {
            if (collection.Contains(this))
                return;
            collection.Add(this);
            foreach (var item in collidedObjects)
            {
                item.AddCollided(collection);
            }
        }

        /// <summary>
        /// Relinks, in the given order, only the members of this stacker's contact group. For order
        /// A, B, C with group {A, C}: A becomes head with no predecessor, B is skipped, and C links
        /// after A and ends the chain; B's links are left for the other side's call.
        /// </summary>
        private void RebuildStack(List<TagStacker> order)
        {
            collection_PREALLOCATED.Clear();
            this.AddCollided(collection_PREALLOCATED);

            TagStacker top = null;
            TagStacker lastInRow = null;
            foreach (TagStacker ts in order)
            {
                if (collection_PREALLOCATED.Contains(ts))
                {
                    ts.prevStacker = lastInRow;
                    ts.nextStacker = null;
                    if (lastInRow != null)
                    {
                        lastInRow.nextStacker = ts;
                    }else
                    {
                        top = ts;
                    }
                    lastInRow = ts;
                }
            }

            // The new head's ObjectToMove is set to this stacker's initialPosition.
            if(top != null)
            {
                top.ObjectToMove.transform.localPosition = initialPosition;
            }
        }

        /// <summary>
        /// Checks if two TagStackers are in the same stack
        /// </summary>
        /// <param name="ts1"></param>
        /// <param name="ts2"></param>
        /// <returns></returns>
        private bool AreConnected(TagStacker ts1, TagStacker ts2)
        {
            if(ts1 == ts2)
            {
                return true;
            }
            while (ts1 != null)
            {
                ts1 = ts1.nextStacker;
                if(ts1 == ts2)
                {
                    return true;
                }
            }
            return false;
        }

        void Start()
        {
            TagStacker.nextID++;
            this.id = TagStacker.nextID;
            // Needs ObjectToMove assigned; read once here and reused by RebuildStack.
            this.initialPosition = ObjectToMove.transform.localPosition;
        }

        /// <summary>
        /// Two passes from the head. The first finds whether any member is highlighted and keeps
        /// the last solving scene seen, stopping once both are found; the second writes both values
        /// to every member. With scenes on members 1 and 2 and a highlight on member 3, the chain
        /// gets member 2's scene.
        /// </summary>
        public void UpdateHighlight()
        {
            TagStacker bottom = GetBottomStacker();
            TagStacker ts = bottom;
            bool isHighlightedInHierarchy = false;
            Scene highlightInHierarchy = null;

            while (ts != null)
            {
                if (ts.IsHighlighted)
                {
                    isHighlightedInHierarchy = true;
                }

                if (ts.SolvingScene != null)
                {
                    highlightInHierarchy = ts.SolvingScene;
                }

                if(highlightInHierarchy != null && isHighlightedInHierarchy != false)
                {
                    break;
                }
                ts = ts.nextStacker;
            }

            ts = bottom;

            while (ts != null)
            {
                ts.isHighlightInHierarchy = isHighlightedInHierarchy;
                ts.solveInHierarchy = highlightInHierarchy;
                ts = ts.nextStacker;
            }

        }

        void Update()
        {
            //Move in direction of tag in front
            
            Vector3 thisPosition = transform.position;
            Vector3 prevPosition = thisPosition;
            // Only a stacker with a predecessor counts as in a stack; a head aims at its own
            // position unless a solving scene applies.
            bool isInStack = prevStacker != null;

            if (isInStack)
            {
                prevPosition = prevStacker.ObjectToMove.transform.position;
            }

            //Display
            float heightClampBase = 1.0f;

            

            Vector3 position3d = thisPosition;
            if(CameraManager.instance != null && CameraManager.instance.GameCamera != null)
            {
                
                position3d = CameraManager.instance.GameCamera.transform.position;

               // Square root of the camera's height above this tag, never below zero; a camera 16
               // units above gives 4, stretching the 0.03 stack z to 0.12.
               heightClampBase = Mathf.Pow(Mathf.Clamp(position3d.y - thisPosition.y, 0.0f, float.PositiveInfinity), 0.5f);
            }

            //Displacement
            Vector3 displacement = Vector3.zero;
            // First match wins: a head follows the solving scene's tag; for non-heads a selected
            // scene, then this stacker's selection, then a chain highlight, then plain stacking
            // set the offset. A head with no scene gets no offset.
            if(solveInHierarchy != null && isInStack == false)
            {
                displacement = SCENE_SOLVE_DISPLACEMENT;
                prevPosition = solveInHierarchy.tag.transform.position;
            }
            else if (solveInHierarchy != null && solveInHierarchy.IsSelected)
            {
                displacement = SELECTION_DISPLACEMENT;
            }
            else if (IsSelected && isInStack != false)
            {
                displacement = SELECTION_DISPLACEMENT;
            }
            else if (this.isHighlightInHierarchy && isInStack != false)
            {
                displacement = MOUSEOVER_DISPLACEMENT;
            }
            else if (isInStack)
            {
                displacement = STACK_DISPLACEMENT;
            }

            // Gap from ObjectToMove to the target; only z is scaled by the height factor.
            Vector3 update = prevPosition + new Vector3(displacement.x, displacement.y, displacement.z * heightClampBase) - ObjectToMove.transform.position;

            if (DontUpdatePosition == false)
            {
                // NaN or infinite positions are reset to the parent's origin, both before and
                // after the move.
                if (IsPositionInvalid(ObjectToMove.position))
                {
                    UnityEngine.Debug.LogError("TagStacker wrong position - before update");
                    ObjectToMove.localPosition = Vector3.zero;
                }

                try
                {
                    // Each frame closes 10 × deltaTime of the gap, about 17 percent at 60 fps; the
                    // 0.095 cap limits a slow frame to 95 percent, so the move never overshoots.
                    ObjectToMove.position = ObjectToMove.position + update * DISPLACEMENT_LAG * Mathf.Min(Time.deltaTime, MAX_DISPLACEMENT_DELAY);
                }
                catch
                {
                    UnityEngine.Debug.LogError("TagStacker wrong position");
                    ObjectToMove.localPosition = Vector3.zero;
                }
                if (IsPositionInvalid(ObjectToMove.position))
                {
                    UnityEngine.Debug.LogError("TagStacker wrong position - after update");
                    ObjectToMove.localPosition = Vector3.zero;
                }
            }
        }
        private const float DISPLACEMENT_LAG = 10f;
        private const float MAX_DISPLACEMENT_DELAY = 0.095f;

        private bool IsPositionInvalid(Vector3 p)
        {
            return float.IsNaN(p.x) || float.IsPositiveInfinity(p.x) || float.IsNegativeInfinity(p.x) || float.IsNaN(p.y) || float.IsPositiveInfinity(p.y) || float.IsNegativeInfinity(p.y) || float.IsNaN(p.z) || float.IsPositiveInfinity(p.z) || float.IsNegativeInfinity(p.z);
        }

        /// <summary>
        /// Walks backward, then forward, from this stacker; false if either walk comes back to it,
        /// meaning the links loop through this stacker.
        /// </summary>
        private bool IsLinkingValid()
        {
            TagStacker prev = prevStacker;
            while (prev != null)
            {
                if (prev == this)
                {
                    return false;
                }
                prev = prev.prevStacker;
            }
            TagStacker next = nextStacker;
            while (next != null)
            {
                if (next == this)
                {
                    return false;
                }
                next = next.nextStacker;
            }
            return true;
        }

        private void ValidateLinking()
        {
            if (this.IsLinkingValid() == false) throw new System.Exception("Invlid linking");
        }
    }
}
