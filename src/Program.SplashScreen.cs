using System.Linq;
using com.drarezo.errorhandler;
using com.drarezo.operator112.cameras;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.mails;
using com.drarezo.operator112.gamelogic.onsite;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.menu;
using com.drarezo.operator112.UI.menu.options;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.UI.totd;
using com.drarezo.utilities;
using com.drarezo.utilities.achievements;
using com.drarezo.utilities.SceneLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.U2D;
using UnityEngine.Video;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        static void BuildSplashScreen()
        {
            Root("EventSystem").AddComponent<EventSystem>();

            var menuAudio = Root("MenuAudio").AddComponent<MenuAudio>();
            Blanks(menuAudio);

            var cameras = Root("CameraManager");
            var cameraManager = cameras.AddComponent<CameraManager>();
            var gameCamera = Child(cameras, "GameCamera").AddComponent<GameCamera>();
            // The map's camera tilts on a child of the game camera, which moves over its curve.
            Child(gameCamera.gameObject, "Camera").AddComponent<Camera>();
            Set(gameCamera, "switchMovement", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            gameCamera.Cam.enabled = false;
            // The big-screen camera looks at the menu's globe, above the districts map's camera.
            var menuCamera = Child(cameras, "MenuCamera");
            menuCamera.transform.position = new Vector3(0f, 100f, 0f);
            menuCamera.AddComponent<Camera>();
            Blanks(menuCamera.AddComponent<MainMenuBigscreenCamera>());
            var viewport = Child(cameras, "ViewportCamera");
            viewport.SetActive(false);
            Set(cameraManager, "gameCamera", gameCamera);
            Set(cameraManager, "menuCamera", menuCamera.AddComponent<CameraBase>());
            Set(cameraManager, "onsiteCamera", Child(cameras, "OnsiteCamera").AddComponent<OnsiteCamera>());
            // The districts view's camera: its background picture sets the background's aspect.
            var viewportCamera = viewport.AddComponent<DistrictsViewportCamera>();
            var background = Child(viewport, "background");
            background.AddComponent<MeshRenderer>().material = new Material((Shader)null) { mainTexture = new Texture2D(2, 1) };
            Set(viewportCamera, "background", background);
            Set(cameraManager, "viewportCamera", viewportCamera);
            Blanks(cameraManager);
            // The UI's and the tags' cameras see only their layers, not the map under the mouse.
            cameraManager.UiCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
            cameraManager.TagCamera.cullingMask = 1 << LayerMask.NameToLayer("Tag");

            // The shared assets and the achievements live through every scene.
            var library = Root("ScriptableObjectLibrary").AddComponent<ScriptableObjectLibrary>();
            // The units' radio messages, by the ids the code asks for: shown on the radio bar, no voice.
            library.radioMessageLibrary = Asset<RadioMessageLibrary>(radio => radio.radioMessages = new[]
            {
                "attacked", "billgiven", "callall", "cancelled", "cant_inj", "chase_start", "checked", "choose",
                "deploy_firestation", "deploy_medstation", "deploy_polstation", "deploy_start", "doctorNeeded", "fire", "go", "goToIncident", "inhospital", "inprison",
                "medical", "medreq", "medtranreq", "need_water", "offduty", "officerdown", "patrolonway", "polreq",
                "poltransreq", "reinforcement", "resolved", "roger", "rtb", "spotted", "stuck", "toomany",
                "unable", "underfire", "waiting_backup", "wtf",
            }.Select(id => new RadioMessage { id = id, useRadioBar = true }).ToList());
            library.sceneTypeIcons = Asset<SceneTypeIcons>(icons => icons.defaultBackgroundValue = Asset<SceneTypeBackGround>());
            library.onsiteWorkIconDatabase = Asset<OnsiteWorkIconDatabase>(icons => Set(icons, "tooltipIcons", new SpriteAtlas()));
            library.stringToSprite = Asset<StringToSprite>();
            // Missing audio where the code loads it: a blank second of the radio's chatter and of
            // the operator's generic emergency line, and the scenario events' sounds in their three variants.
            library.audioLibrary = Asset<AudioLibrary>(audio => audio.listAudio = new[] { "Audio/Radio/chatter/chatter", "calls/c_emergency" }
                .Concat(new[] { "riot_peaceful", "riot_aggressive", "vip", "vip_second", "vip_third", "vip_arrived", "planecrash_impact", "concert", "concert_half", "concert_over", "final_chase_start", "final_chase_escaped" }
                    .SelectMany(id => new[] { 1, 2, 3 }.Select(n => "Audio/Radio/Scenarios/" + id + n)))
                .Select(path => new AudioLibrary.StringToAuio { path = path, audioClip = AudioClip.Create(path, 44100, 1, 44100, false) }).ToList());
            library.mailIconLibrary = Asset<MailIconLibrary>();
            // The mails' inline sprites: none (missing art).
            library.mailSprites = ScriptableObject.CreateInstance<TMPro.TMP_SpriteAsset>();
            Serialized(library);
            Root("AchievementsManager").AddComponent<AchievementsManager>();

            var loaderObject = Root("SceneLoader");
            var sceneLoader = loaderObject.AddComponent<SceneLoader>();
            // The shared coroutine runner lives through every scene with the loader.
            loaderObject.AddComponent<CoroutineRunner>();
            var tips = Child(loaderObject, "TipsLoader").AddComponent<TipsSceneLoader>();
            var tipsManager = Child(tips.gameObject, "TipsPanel").AddComponent<TipsManager>();
            var tipsLibrary = ScriptableObject.CreateInstance<TipLibrary>();
            tipsLibrary.Tips = new[] { new TipDefinition { Id = "dispatch" } };
            Set(tipsManager, "tipsLibrary", tipsLibrary);
            Blanks(tipsManager);
            Set(tips, "tipsPanel", tipsManager);
            // The Start button shows in its canvas group once the scene is ready; the bar fades
            // in its own.
            var startGroup = Child(tips.gameObject, "startBtnCanvas").AddComponent<CanvasGroup>();
            Set(tips, "startBtnCanvas", startGroup);
            Set(tips, "startButton", Child(startGroup.gameObject, "startButton").AddComponent<Button>());
            // The Cancel button shows in its own group only while a scene loads.
            var cancelGroup = Child(tips.gameObject, "cancelBtnCanvas").AddComponent<CanvasGroup>();
            cancelGroup.alpha = 0f;
            cancelGroup.interactable = false;
            cancelGroup.blocksRaycasts = false;
            Set(tips, "cancelBtnCanvas", cancelGroup);
            Set(tips, "cancelButton", Child(cancelGroup.gameObject, "cancelButton").AddComponent<Button>());
            var loadingBar = Child(tips.gameObject, "loadingBar");
            loadingBar.AddComponent<CanvasGroup>();
            Set(tips, "loadingBar", loadingBar.AddComponent<Slider>());
            Blanks(tips);
            var logo = Child(loaderObject, "LogoLoader").AddComponent<SimpleLogoLoader>();
            var logoCanvas = Child(logo.gameObject, "Logo");
            logoCanvas.AddComponent<CanvasGroup>().alpha = 0f;
            logoCanvas.SetActive(false);
            Set(logo, "canvasGroup", logoCanvas.GetComponent<CanvasGroup>());
            Set(sceneLoader, "tipsLoader", tips);
            Set(sceneLoader, "logoLoader", logo);
            Set(sceneLoader, "optionsPanel", BuildOptions(loaderObject));
            BuildEscPopUp(sceneLoader);
            Blanks(sceneLoader);
            BuildErrorReport(Root("ErrorHandler").AddComponent<ErrorHandler>());

            // The launcher's content sits under its (hidden) canvas; the splash plays the intro
            // once the launcher is gone. The intro video is missing art: it never gets ready, so
            // a key goes on to the menu.
            var splash = Root("SplashScreen").AddComponent<SplashScreen>();
            var launcherCanvas = Child(splash.gameObject, "LauncherCanvas");
            var launcher = Child(Child(launcherCanvas, "Launcher"), "LauncherContent");
            Child(launcher, "LauncherPanel");
            launcherCanvas.SetActive(false);
            Set(splash, "launcherObj", launcher);
            Set(splash, "videoPlayer", Child(splash.gameObject, "Intro").AddComponent<VideoPlayer>());
            Blanks(splash);
        }
    }
}
