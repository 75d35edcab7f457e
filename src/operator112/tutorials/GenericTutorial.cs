using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic.tasks;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.util;
using UnityEngine;

namespace com.drarezo.operator112.tutorials
{
    /// <summary>
    /// Tutorial task, that is a MonoBehaviour implementing ITask
    ///
    /// Similar to task, it has an id, and the id should be clearly specified in every single subclass.
    /// It is important to make it to the id, since text descriptions are based on them.
    /// </summary>
    public abstract class GenericTutorial : MonoBehaviour, ITask
    {
        /// <summary>
        /// Tutorial will autoabort/autoskip only if this is true (depending on AbortTutorialOnExecutionConditionsNotMet)
        /// </summary>
        [SerializeField] protected bool CheckExecutionCondition = false;
        
        /// <summary>
        /// If this is true, tutorial will autoabort, otherwise it will autoskip
        /// </summary>
        [SerializeField] protected bool AbortTutorialOnExecutionConditionsNotMet = false;
        
        /// <summary>
        /// In case execution cond. is not met, this object will invoke either skip or abort
        /// </summary>
        private IEnumerator tutorialConditionCoroutine;

        /// <summary>
        /// Objects registered through CheckObject
        /// </summary>
        private List<Object> objectList = new List<Object>();

        /// <summary>
        /// Aborts the task
        /// </summary>
        public abstract void Abort();

        /// <summary>
        /// Polled every half second while CheckExecutionCondition is set; returning false once ends
        /// the tutorial state.
        /// </summary>
        public virtual bool CheckExecutionConditions()
        {
            return true;
        }

        /// <summary>
        /// Give execution options for your descendant classes
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerator Execute();

        /// <summary>
        /// Overrides must call base, or the condition polling keeps running after the task ends.
        /// </summary>
        public virtual void TaskEnded()
        {
            if (tutorialConditionCoroutine != null)
            {
                StopCoroutine(tutorialConditionCoroutine);
            }
        }

        public virtual void TaskStarted()
        {
            string description;
            // A missing title key clears the title instead of showing the raw key.
            if (!LocalizationEditor.LEManager.TryGet(string.Format("text.descriptions.{0}_title", Id), out description))
            {
                description = null;
            }

            MonoBehaviourSingleton<TutorialManager>.instance.SetTutorialTitle(description);
            
            if(CheckExecutionCondition)
            {
                tutorialConditionCoroutine = CheckConditions();
                StartCoroutine(tutorialConditionCoroutine);
            }
        }

        protected virtual void Awake()
        {
            CheckAssertions();
        }

        /// <summary>
        ///     Checks Conditions, either aborts or skips tutorial state on fail
        /// </summary>
        /// <returns></returns>
        private IEnumerator CheckConditions()
        {
            // Conditions are checked right away, then every 0.5 s of scaled time.
            while (CheckExecutionConditions())
            {
                yield return new WaitForSeconds(0.5f);
            }

            //Conditions false
            if (this.AbortTutorialOnExecutionConditionsNotMet)
            {
                MonoBehaviourSingleton<TutorialManager>.instance.AbortTutorial();    
            }
            else
            {
                MonoBehaviourSingleton<TutorialManager>.instance.SkipCurrentTutorialState(null, true);
            }
        }

        public void CheckObject(Object gObject)
        {
            for (int i = 0; i < this.objectList.Count; i++)
            {
            }

            this.objectList.Add(gObject);
        }
        
        public virtual void PreStart()
        {
        }

        public abstract void CheckAssertions();

        /// <summary>
        /// Used to build localization keys such as text.descriptions.&lt;Id&gt;_title, so it must
        /// match the text tables.
        /// </summary>
        public abstract string Id { get; }
    }
}
