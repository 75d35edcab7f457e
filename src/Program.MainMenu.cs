using com.drarezo.operator112.credits;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.menu.earth;
using com.drarezo.operator112.UI.menu.playMenu;
using com.drarezo.operator112.utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        static void BuildMainMenu()
        {
            Root("EventSystem").AddComponent<EventSystem>();
            var stateManager = Root("GameStateManager").AddComponent<GameStateManager>();
            stateManager.startOption = GameStateManager.StartOption.StartOnMainMenu;
            Root("DevConsole").AddComponent<DevConsoleCommands>();

            var credits = Root("CreditsManager");
            var creditsCanvas = Child(credits, "CreditsCanvas");
            creditsCanvas.SetActive(false);
            Blanks(Child(creditsCanvas, "Credits").AddComponent<Credits>());
            Set(credits.AddComponent<CreditsManager>(), "CreditsCanvase", creditsCanvas);

            var menu = Root("PlayMenu");
            var playMenu = menu.AddComponent<PlayMenu>();
            var panels = Child(menu, "Panels").AddComponent<PanelContainer>();
            var main = Panel<PlayMenuPanelMain>(panels.gameObject, "MainPanel");
            foreach (string state in new[] { "continueBackGroundSetActivetveChange", "continueBtnSetActivetveChange", "loadGameBtnSetActivetveChange" })
            {
                var change = Child(main.gameObject, state).AddComponent<GameObjectSetActivetveChange>();
                Blanks(change);
                Set(main, state, change);
            }
            panels.playMenuPanel = main;
            // The other panels (campaign, free game, load, scenarios, extras, districts) are not
            // built yet: blank panels stand in for them.
            panels.campaignPanel = Panel<PlayMenuPanel>(panels.gameObject, "CampaignPanel");
            panels.scenariosPanel = Panel<PlayMenuPanel>(panels.gameObject, "ScenariosPanel");
            panels.districtsViewPanel = Panel<PlayMenuPanel>(panels.gameObject, "DistrictsPanel");
            panels.searchPanel = Panel<PlayMenuPanel>(panels.gameObject, "SearchPanel");
            panels.loadGamePanel = Panel<PlayMenuPanel>(panels.gameObject, "LoadGamePanel");
            panels.extrasPanel = Panel<PlayMenuPanel>(panels.gameObject, "ExtrasPanel");
            var earth = Child(menu, "Earth").AddComponent<MenuEarth>();
            Blanks(earth);
            var globe = Child(menu, "Globe").AddComponent<GlobeClicker>();
            globe.earth = earth;
            Blanks(globe);
            var earthCanvas = Child(menu, "EarthCanvas").AddComponent<EarthCanvas>();
            Set(earthCanvas, "rect", earthCanvas.gameObject.AddComponent<RectTransform>());
            Blanks(earthCanvas);
            var room = Child(menu, "RoomCamera").AddComponent<MainMenuRoomCamera>();
            Blanks(room);
            Set(playMenu, "panels", panels);
            Set(playMenu, "earth", earth);
            Set(playMenu, "globeClicker", globe);
            Set(playMenu, "earthCanvas", earthCanvas);
            Set(playMenu, "roomCamera", room);
            Blanks(playMenu);
        }

        static T Panel<T>(GameObject parent, string name) where T : PlayMenuPanel
        {
            var panel = Child(parent, name).AddComponent<T>();
            var shown = Child(panel.gameObject, name + "Content");
            shown.SetActive(false);
            Set(panel, "panelObject", shown.transform);
            Blanks(panel);
            return panel;
        }
    }
}
