/*
 * Speech-bubble tooltip that shows a localized short radio message, optionally with a dispatcher's
 * face beside it. ShowRadioTooltip can hold the bubble open until a predicate turns false, using a
 * coroutine run on GameManager that then sets the animator's canHide flag. Otherwise it plays a
 * plain reveal, which is refused while a hold is active. After setting the text, it sizes the
 * bubble, glow and mask to the text width and repositions the face and the tooltip. With the
 * optimisation flag on, Update switches these pieces and itself off once the text has faded, and
 * the next show switches them back on.
 */
using System.Collections;
using com.drarezo.operator112.gamelogic.dispatchers;
using com.drarezo.operator112.gamelogic.people;
using com.drarezo.operator112.util;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.UI.ingame
{
    public class RadioTooltip : MonoBehaviour
    {
        public Animator tooltipAnimator;
        public MeshRenderer textMeshRenderer;
        public TextMeshPro message;
        public SpriteRenderer bubble;
        [SerializeField] public bool moveWhenUpdateText = true;
        public SpriteRenderer glow;
        public SpriteRenderer radioTooltipBackGround;
        public SpriteRenderer radioTooltipBackGround2;
        public SpriteMask radioTooltipMask;
        public GameObject dispatcherGameObject;
        [SerializeField]
        private PersonSpriteProxy personSpriteProxy;
        private string lastTextMessage = string.Empty;

        /// <summary>
        /// Set on every enable and cleared on disable; Update reads it to reapply a held message
        /// after the component comes back on.
        /// </summary>
        private bool wasEnableLastFrame;

        /// <summary>
        /// Hashed once so each SetBool call avoids a string lookup.
        /// </summary>
        private int idcanHide = Animator.StringToHash("canHide");
        /// <summary>
        /// Non-null while a held message is waiting for its predicate; other methods read this as
        /// "hold active".
        /// </summary>
        private Coroutine WaitUntilAndSetAnimatorCanHideCorutine;

        /// <summary>
        /// Time.time of the last show in optimisation mode; Update measures the turn-off delay from
        /// this value.
        /// </summary>
        private float timeReval;

        /// <summary>
        /// When the optimisation flag is on, everything begins hidden and Update is off until a message turns them on.
        /// </summary>
        private void Awake()
        {
            // Places the text mesh at order 11 on the MapUnits sorting layer, so it sorts among
            // the map sprites.
            textMeshRenderer.sortingLayerName = "MapUnits";
            textMeshRenderer.sortingOrder = 11;

            if (Config.instance.devConfig.optimizationConfig.carsRadioTooltipTurnOffItems)
            {
                enabled = false;
                textMeshRenderer.enabled = false;
                message.enabled = false;
                radioTooltipBackGround.enabled = false;
                radioTooltipMask.enabled = false;
                glow.enabled = false;
            }
        }
        
        private void OnEnable()
        {
            wasEnableLastFrame = true;
        }

        private void OnDisable()
        {
            wasEnableLastFrame = false;
        }

        public void SetFaceDispatcher(Dispatcher disptecher)
        {
            // Passes the dispatcher's appearance to the face proxy; without an assigned proxy, it
            // only logs.
            if (personSpriteProxy != null)
            {
                personSpriteProxy.Init(disptecher.appearance);
            }
            else
            {
                Debug.LogError("this.dispatcher == null");
            }
        }

        /// <summary>
        /// Waits for at least one frame end, then polls the predicate once per frame end while it
        /// returns true. The this != null test uses Unity's destroyed-object check, so a tooltip
        /// destroyed during the wait is left alone. Clearing the handle at the end lets plain
        /// messages show again and lets Update switch the tooltip off.
        /// </summary>
        public IEnumerator WaitUntilAndSetAnimatorCanHide(System.Func<bool> waitUntil)
        {
            yield return new WaitForEndOfFrame();
            while (waitUntil())
            {
                yield return new WaitForEndOfFrame();
            }

            if (this != null && tooltipAnimator != null)
            {
                this.tooltipAnimator.SetBool(idcanHide, true);
            }

            this.WaitUntilAndSetAnimatorCanHideCorutine = null;
        }

        public void ShowRadioTooltip(string messageName, System.Func<bool> waitUntil = null, string messageParameter = null, bool important = false )
        {
            // A new held message replaces any earlier hold. The coroutine runs on GameManager, so
            // it must also be stopped there, and it keeps running even if this tooltip's
            // GameObject is deactivated.
            if (waitUntil != null)
            {
                if (this.WaitUntilAndSetAnimatorCanHideCorutine != null)
                {
                    Debug.Log("WaitUntilAndSetAnimatorCanHideCorutine != null");
                    MonoBehaviourSingleton<GameManager>.instance.StopCoroutine(this.WaitUntilAndSetAnimatorCanHideCorutine);
                    this.WaitUntilAndSetAnimatorCanHideCorutine = null;
                }
                this.WaitUntilAndSetAnimatorCanHideCorutine = MonoBehaviourSingleton<GameManager>.instance.StartCoroutine(WaitUntilAndSetAnimatorCanHide(waitUntil));
                this.tooltipAnimator.SetBool(idcanHide, false);
                this.tooltipAnimator.Play("Reveal2");
            }
            else
            {
                // A plain message never overrides a held one; it is dropped with only a log line.
                if (this.WaitUntilAndSetAnimatorCanHideCorutine != null)
                {
                    Debug.Log("not showing message where other meesage is on messageName="+ messageName);
                    return; 
                }
                this.tooltipAnimator.SetBool(idcanHide, true);
                this.tooltipAnimator.Play("Reveal");
            }
            
            // For example, messageName "rvoice_x" reads the key "text.radio.rvoice_x_short".
            string messageToSet = LocalizationEditor.LEManager.Get("text.radio." + messageName + "_short");
            if (messageParameter != null)
            {
                try
                {
                    // An empty parameter is shown as "???" so the format placeholder is still
                    // filled; a format failure is logged and leaves the unformatted text.
                    if (string.IsNullOrEmpty(messageParameter))
                    {
                        messageParameter = "???";
                        Debug.LogWarning("RadioTooltip parameter is bad fix me pls");
                    }
                    
                    messageToSet = string.Format(messageToSet, messageParameter);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("RadioTooltip stringFromatProblem");
                    Debug.LogException(e);
                }
            }

            // An empty lookup result falls back to the raw message name, so the bubble still shows
            // something.
            if (messageToSet == string.Empty)
            {
                messageToSet = messageName;
            }

            // Undoes the turn-off done by Awake or Update and restarts the fade timer from now.
            if (Config.instance.devConfig.optimizationConfig.carsRadioTooltipTurnOffItems)
            {
                if (this.dispatcherGameObject != null)
                {
                    this.dispatcherGameObject.gameObject.SetActive(true);
                }

                this.glow.enabled = true;
                this.radioTooltipBackGround.enabled = true;
                this.radioTooltipMask.enabled = true;
                this.message.enabled = true;
                this.timeReval = Time.time;
                this.textMeshRenderer.enabled = true;

                this.enabled = true;
            }

            lastTextMessage = messageToSet;
            this.message.text = messageToSet;
            this.message.ForceMeshUpdate();
            // Worked example: text 2 units wide gives a bubble width of 2.3, glow 2.3, mask
            // x-scale 1.38, face x at -1.305, and tooltip x at 0.37 plus the absolute parent x.
            this.bubble.size = new Vector2(this.message.textBounds.extents.x*2 + 0.3f, this.bubble.size.y);
            if (this.dispatcherGameObject != null)
            {
                try
                {
                    this.dispatcherGameObject.transform.localPosition = new Vector3(-this.bubble.size.x/2f - 0.155f, -0.321f, 0);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (moveWhenUpdateText)
            {
                // The offset grows with bubble width and with the parent's absolute x position.
                this.transform.localPosition = new Vector3(0.15f * bubble.size.x + 0.025f + Mathf.Abs(this.transform.parent.localPosition.x), this.transform.localPosition.y, this.transform.localPosition.z);
            }

            this.glow.size = this.bubble.size;
            this.radioTooltipMask.transform.localScale = new Vector3(0.6f * this.bubble.size.x, 1, 1);
        }

        private void Update()
        {
            if (Config.instance.devConfig.optimizationConfig.carsRadioTooltipTurnOffItems)
            {
                // After timeToTurnoffText seconds since the last show, and once the animator has
                // faded the text to zero alpha, everything but the glow is switched off, including
                // Update itself, unless a hold is active.
                if (Time.time - this.timeReval > Config.instance.devConfig.optimizationConfig.timeToTurnoffText)
                {
                    Color listColors = this.message.color;
                    if (listColors.a == 0)
                    {
                        if (this.WaitUntilAndSetAnimatorCanHideCorutine == null)
                        {
                            if (this.dispatcherGameObject != null)
                            {
                                this.dispatcherGameObject.gameObject.SetActive(false);
                            }

                            this.textMeshRenderer.enabled = false;
                            this.message.enabled = false;
                            this.enabled = false;
                            this.radioTooltipBackGround.enabled = false;
                            this.radioTooltipMask.enabled = false;
                        }
                        else if (Config.instance.devConfig.optimizationConfig.timeToTurnoffText != 1)
                        {
                            Debug.LogError("this is erro s shoud be 1");
                        }
                    }
                }

                if (Time.time - this.timeReval > Config.instance.devConfig.optimizationConfig.timeToTurnoffText)
                {
                    // The glow is switched off based on its own alpha reaching zero, independently
                    // of the text.
                    if (this.glow.color.a == 0 && this.WaitUntilAndSetAnimatorCanHideCorutine == null)
                    {
                        this.glow.enabled = false;
                    }
                }
            }

            // While a hold is active, if the animator has left Reveal2 after a re-enable, this
            // replays Reveal2 and reapplies the saved text and layout. Once the animator is in
            // Reveal2, the flag is cleared and this check stops.
            if (this.WaitUntilAndSetAnimatorCanHideCorutine != null && this.wasEnableLastFrame)
            {
                if (!this.tooltipAnimator.GetCurrentAnimatorStateInfo(0).IsName("Reveal2"))
                {
                    this.tooltipAnimator.SetBool(idcanHide, false);
                    this.tooltipAnimator.Play("Reveal2");
                    
                    this.message.text = this.lastTextMessage;
                    this.message.ForceMeshUpdate();
                    this.bubble.size = new Vector2(this.message.textBounds.extents.x*2 + 0.3f, this.bubble.size.y);
                    if (this.moveWhenUpdateText)
                    {
                        this.transform.localPosition = new Vector3(0.15f * bubble.size.x + 0.025f + Mathf.Abs(this.transform.parent.localPosition.x), this.transform.localPosition.y, this.transform.localPosition.z);
                    }
                    this.glow.size = this.bubble.size;
                    this.radioTooltipMask.transform.localScale = new Vector3(0.6f * this.bubble.size.x, 1, 1);
                    if (this.dispatcherGameObject != null)
                    {
                        try
                        {
                            this.dispatcherGameObject.transform.localPosition = new Vector3(-this.bubble.size.x/2f - 0.155f, -0.321f, 0);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
                else
                {
                    this.wasEnableLastFrame = false;
                }
            }



        }

        /// <summary>
        /// Zeroing timeReval makes the optimisation delay count as already passed. canHide is set
        /// so the animator may hide, and the hold coroutine is stopped on GameManager, where it was
        /// started.
        /// </summary>
        public void CleanOnEndDuty()
        {
            this.timeReval = 0;
            this.tooltipAnimator.SetBool(idcanHide, true);
            if (this.WaitUntilAndSetAnimatorCanHideCorutine != null)
            {
                MonoBehaviourSingleton<GameManager>.instance.StopCoroutine(this.WaitUntilAndSetAnimatorCanHideCorutine);
                this.WaitUntilAndSetAnimatorCanHideCorutine = null;
            }
        }

        public void ShowDispatcherFace()
        {
            if (this.dispatcherGameObject != null)
            {
                this.dispatcherGameObject.SetActive(true);
            }
        }

        public void HideDispatcherFace()
        {
            if (this.dispatcherGameObject != null)
            {
                this.dispatcherGameObject.SetActive(false);
            }
        }

        public void RemoveDispatcherFace()
        {
            if (this.personSpriteProxy != null)
            {
                this.personSpriteProxy.RemoveFace();
            }
        }
    }
}
