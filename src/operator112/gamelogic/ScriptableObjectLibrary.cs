/*
 * Scene singleton that exposes shared assets as serialized public fields: message, icon, audio and
 * mail libraries, a sprite asset, and curves for bomb damage by distance and incident time-out.
 * Start keeps its object alive across scene loads and initialises the onsite work icon database.
 */
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.gamelogic;
using com.drarezo.utilities;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic
{
    public class ScriptableObjectLibrary : MonoBehaviourSingleton<ScriptableObjectLibrary>
    {
        public RadioMessageLibrary radioMessageLibrary;
        public SceneTypeIcons sceneTypeIcons;
        public OnsiteWorkIconDatabase onsiteWorkIconDatabase;
        public StringToSprite stringToSprite;
        public AnimationCurve damagePerDistansBomb;
        public AudioLibrary audioLibrary;
        public AnimationCurve incidentTimeOut;
        public AnimationCurve incidentTimeOutSpeedAnimationPulse;
        public mails.MailIconLibrary mailIconLibrary;
        public TMP_SpriteAsset mailSprites;

        void Start()
        {
            DontDestroyOnLoad(this);
            onsiteWorkIconDatabase.Init();
        }
    }
}
