using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.gamelogic.audio;
using com.drarezo.operator112.gamelogic.calls;
using com.drarezo.operator112.gamelogic.equipment;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.UI;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.ingame;
using com.drarezo.operator112.UI.mails;
using com.drarezo.operator112.UI.management;
using com.drarezo.operator112.UI.management.gearEditor;
using com.drarezo.utilities;
using com.drarezo.utilities.visual.texteffects;
using com.drarezo.worldmaker;
using UnityEngine;
using UnityEngine.UI;

namespace com.drarezo.operator112
{
    public static partial class Program
    {
        /// <summary>
        /// The gameplay scene's management side: the management controller and its screens, the
        /// mails, and the in-game UI that a started duty uses (on the GameManager object).
        /// </summary>
        static void BuildManagement(GameObject game)
        {
            var gameManager = game.GetComponent<GameManager>();
            assets.Clear();
            var prefabs = new GameObject("ManagementPrefabs");
            prefabs.SetActive(false);

            // The screens: the shops on the right, the info panels on the left, each hidden until
            // the controller shows it. The shops' panels listen from the start.
            var ui = Root("ManagementUI").AddComponent<ManagementUI>();
            var vehicles = Part<VehiclePanel>(ui.gameObject, "VehiclePanel");
            ui.vehicleShopPanel = Panel(ui, "vehicleShopPanel");
            vehicles.VehicleShop.transform.SetParent(ui.vehicleShopPanel.transform, false);
            vehicles.VehicleReserve.transform.SetParent(ui.vehicleShopPanel.transform, false);
            // The shop's service tabs: a new squad's shop shows nothing until one is picked.
            foreach (var service in new[] { ManagementObject.ObjectType.POLICE, ManagementObject.ObjectType.MEDICAL, ManagementObject.ObjectType.FIRE })
                Part<FilterButton>(ui.vehicleShopPanel, service.ToString().ToLowerInvariant() + "ShopButton").filterMode = service;
            ui.teamMemberShopPanel = Panel(ui, "teamMemberShopPanel");
            var members = Part<TeamMemberPanel>(ui.teamMemberShopPanel, "TeamMemberPanel");
            ui.gearShopPanel = Panel(ui, "gearShopPanel");
            Part<GearPanel>(ui.gearShopPanel, "GearPanel");
            ui.customGearShopPanel = Panel(ui, "customGearShopPanel");
            // The gear editor: a slot a kind of equipment, each picked from its dropdown.
            var gearEditor = Part<GearEditor>(ui.customGearShopPanel, "GearEditor", editor => Set(editor, "equipmentSlots",
                Enum.GetValues(typeof(EquipmentSlotType)).Cast<EquipmentSlotType>().Where(slot => slot != EquipmentSlotType.NONE).Select(slot =>
                    Part<EquipmentSlot>(editor.gameObject, slot.ToString(), s =>
                    {
                        Set(s, "equipmentSlot", slot);
                        Set(s, "slotDropdown", UiChild(s.gameObject, slot.ToString().ToLowerInvariant() + "Dropdown").AddComponent<TMPro.TMP_Dropdown>());
                        Set(s, "noOptionText", UiChild(UiChild(s.gameObject, "noOption"), "noOptionText").AddComponent<TMPro.TextMeshProUGUI>());
                    })).ToList()));
            ui.predefinedSquadsPanel = List<PredefinedSquadsPanel>(ui, "predefinedSquadsPanel", "PredefinedSquadLabel");
            // The squads are the panel shown first: it listens from the scene's start.
            ui.squadsPanel = List<SquadsPanel>(ui, "squadsPanel", "NewSquadLabel");
            ui.squadsPanel.SetActive(true);
            var squads = ui.squadsPanel.GetComponent<SquadsPanel>();
            var scroll = (ScrollRect)Get(squads, "scrollRect");
            scroll.content = (RectTransform)squads.ContentRoot;
            scroll.verticalScrollbar = UiChild(scroll.gameObject, "scrollbar").AddComponent<Scrollbar>();
            ui.objectivesPanel = List<ObjectivesPanel>(ui, "objectivesPanel", null);
            ui.mailPanel = List<MailPanel>(ui, "mailPanel", null);
            ui.incidentStatsPanel = List<IncidentsPanel>(ui, "incidentStatsPanel", "IncidentsTypeCategoryLabel");
            ui.generalStatsPanel = List<GeneralStatsPanel>(ui, "generalStatsPanel", "GeneralStatLabel");
            ui.districtsPanel = List<DistrictsPanel>(ui, "districtsPanel", "DistrictLabel", gameManager.cityGameObject);
            ui.weatherPanel = Panel(ui, "weatherPanel");
            ui.facilityPanel = Panel(ui, "facilityPanel");
            ui.map = gameManager.cityGameObject;
            Fill(ui);

            var controller = Root("ManagementController").AddComponent<ManagementController>();
            Set(controller, "gearEditor", gearEditor);
            Set(controller, "teamMemberPanel", members);
            Set(controller, "incidentsPanel", ui.incidentStatsPanel.GetComponent<IncidentsPanel>());
            controller.newSquadButtonInteractable = Interactable(controller.gameObject, "newSquadButton");
            controller.predefinedSquadsButtonInteractable = Interactable(controller.gameObject, "predefinedSquadsButton");
            var addDistrict = Interactable(controller.gameObject, "addDistrictButton");
            Set(controller, "addDistrictButtonInteractableChange", addDistrict);
            controller.addDistrictButton = addDistrict.Button;
            controller.districtSelectorStatistic = Part<DistrictSelector>(controller.gameObject, "districtSelectorStatistic");
            Set(controller.districtSelectorStatistic, "districtOnStatistic", true);
            Fill(controller);
            Root("ProgressController").AddComponent<ProgressController>();

            // The in-game UI of a duty: its panel on the GameManager, the incident info with the
            // call window and the radio bar.
            var inGameUI = game.GetComponent<InGameUI>();
            inGameUI.selectedUnitPanel = Part<SelectedUnitPanel>(game, "selectedUnitPanel", p => p.PrefabName = "SelectedUnitInfo");
            // The pause and speed buttons light up as a group, each its own button.
            var timeButtons = UiChild(game, "timeButtons").AddComponent<TimeButtonHighlightGroup>();
            inGameUI.pauseButtonInteractableChange = Interactable(timeButtons.gameObject, "pauseButton");
            timeButtons.gradientsSwitcher = new[] { "pause", "speed1", "speed2", "speed3", "speed4" }.Select(speed =>
            {
                var button = inGameUI.pauseButtonInteractableChange.Button;
                if (speed != "pause")
                    Set(inGameUI, speed + "Button", button = UiChild(timeButtons.gameObject, speed + "Button").AddComponent<Button>());
                var switcher = Part<TimeSpeedGradientSwitcher>(button.gameObject, speed + "ButtonSwitcher", s =>
                {
                    s.highlightGroup = timeButtons;
                    s.isToggle = speed == "pause";
                    Set(s, "button", button);
                });
                Set(inGameUI, speed + "ButtonSwitcher", switcher);
                return switcher;
            }).ToArray();
            timeButtons.pause = timeButtons.gradientsSwitcher[0];
            Fill(timeButtons);
            Fill(inGameUI);
            Set(gameManager, "incidentInfo", Part<IncidentInfo>(game, "IncidentInfo", i =>
            {
                i.gameObject.AddComponent<Animator>();
                Set(i, "callWindow", i.gameObject.AddComponent<CallWindow>());
            }));
            Set(gameManager, "radioBar", Part<RadioBar>(game, "RadioBar", bar => Set(bar, "maxAmountOfMessages", 10)));
            // The tooltip of what the mouse is over stands on its own canvas, beside the management's
            // screens, which a duty hides: it shows over both.
            MouseTooltip(Root("TooltipCanvas").AddComponent<Canvas>().gameObject);
            // The duty's sounds: a started duty's units speak on the radio through it.
            Fill(Root("AudioManager").AddComponent<AudioManager>());

            // The list labels, registered by name; a list's labels go back to the pool.
            var set = ScriptableObject.CreateInstance<PrefabsSet>();
            var templates = new Dictionary<string, Component>();
            foreach (var label in new (string name, Type type)[]
            {
                ("VehicleShopGridLabel", typeof(VehicleShopLabel)), ("VehicleGridLabel", typeof(NewVehicleLabel)),
                ("TeamMemberShopGridLabel", typeof(TeamMemberShopLabel)), ("TeamMemberGridLabel", typeof(TeamMemberLabel)),
                ("TeamMemberInjuredGridLabel", typeof(TeamMemberInjuredLabel)), ("NewGearGridLabel", typeof(GearShopLabel)),
                ("TeamMemberTag", typeof(TeamMemberTag)), ("PredefinedTeamMemberTag", typeof(PredefinedSquadTeamMemberTag)),
                ("NewSquadLabel", typeof(NewSquadLabel)), ("PredefinedSquadLabel", typeof(PredefinedSquadLabel)),
                ("MailHeadlineLabel", typeof(MailLabel)), ("ObjectiveLabel", typeof(ObjectiveLabel)),
                ("DistrictLabel", typeof(DistrictLabel)), ("GeneralStatLabel", typeof(GeneralStatLabel)),
                ("IncidentsTypeCategoryLabel", typeof(IncidentsTypeCategoryLabel)), ("RadioMessageLabel", typeof(RadioMessageLabel)),
                ("OptionRadioButton", typeof(LayerLabel)), ("UnitInfo", typeof(UnitListInfo)), ("PersonImage", typeof(PersonImage)), ("SelectedUnitInfo", typeof(SelectedUnitInfo)),
                ("SelectedUnitTeamMemberTag", typeof(SelectedUnitTeamMemberTag)), ("SkillValueBar", typeof(SkillValueBar)),
                ("ReinforcementsLabel", typeof(ReinforcementsLabel)), ("IncidentListTag", typeof(IncidentListTag)),
                ("SceneListTag", typeof(SceneListTag)),
            })
            {
                // The label is its own button, so that a click on the label's name picks it; a
                // predefined squad's buy button (buyButton) is inside its buy label, hidden with it.
                var template = UiChild(prefabs, label.name);
                var buyLabel = label.type == typeof(PredefinedSquadLabel) ? UiChild(template, "buyLabel") : null;
                var holder = buyLabel != null ? UiChild(buyLabel, "buyButton") : template;
                var button = holder.AddComponent<Button>();
                button.image = holder.AddComponent<Image>();
                var element = template.AddComponent(label.type);
                if (buyLabel != null)
                    Set(element, "buyLabel", buyLabel);
                if (label.type.GetField("button") is FieldInfo f && f.FieldType == typeof(Button))
                    f.SetValue(element, button);
                Fill(element);
                set.Prefabs.Add(new PrefabSetItem(template) { isPooled = true, canExpand = true });
                templates[label.name] = element;
            }
            // A member's photo and gear show a swap image on hover.
            var tag = (TeamMemberTag)templates["TeamMemberTag"];
            foreach (var hover in new Component[] { tag.PhotoProxy, tag.gearButton })
                Fill(hover.gameObject.AddComponent<ShowSwapImageOnHover>());
            // A unit's row shows a dot a seat.
            foreach (string info in new[] { "UnitInfo", "SelectedUnitInfo" })
                Fill(((GameObject)Get(templates[info], "seatDotPrefab")).AddComponent<SeatDot>());
            // A mail's answers show when it is opened; each option's button, hidden until the row
            // shows it with its text, calls its option.
            var mail = (MailLabel)templates["MailHeadlineLabel"];
            mail.answersPanelRectTransform.SetParent(mail.collapseCtrl.transform, false);
            mail.collapseCtrl.gameObject.SetActive(false);
            for (int i = 1; i <= 3; i++)
            {
                var option = UiChild(mail.answersPanelRectTransform.gameObject, "mailOption" + i);
                Host.AddPersistentListener(option.AddComponent<Button>().onClick, mail, "SelectOption" + i);
                UiChild(option, "text").AddComponent<TMPro.TextMeshProUGUI>();
                option.SetActive(false);
            }
            // The tip mail's next-tip button shows and hides with its object.
            mail.nextTipButton.transform.SetParent(mail.nextTipGO.transform, false);
            Resources.FindObjectsOfTypeAll<PrefabsDatabase>()[0].PrefabsSources.Add(set);
        }

        // A hidden panel of the management screen.
        static GameObject Panel(ManagementUI ui, string name)
        {
            var panel = Child(ui.gameObject, name);
            panel.SetActive(false);
            return panel;
        }

        // A hidden info panel that is a list view of labels of the named prefab.
        static GameObject List<T>(ManagementUI ui, string name, string prefab, CityTileMap map = null) where T : ListViewAbstract
        {
            var panel = Panel(ui, name);
            var list = panel.AddComponent<T>();
            if (prefab != null)
                Set(list, "PrefabName", prefab);
            if (map != null)
                Set(list, "map", map);
            Fill(list);
            return panel;
        }

        // A button whose interactable state follows the blocking reasons, named for a click.
        static ButtonInteractableChange Interactable(GameObject parent, string name)
        {
            var button = Child(parent, name).AddComponent<Button>();
            var change = button.gameObject.AddComponent<ButtonInteractableChange>();
            Set(change, "button", button);
            Fill(change);
            return change;
        }

        // A child holding a component filled as its scene holds it, after the references set first.
        static T Part<T>(GameObject parent, string name, Action<T> set = null) where T : Component
        {
            var part = UiChild(parent, name).AddComponent<T>();
            set?.Invoke(part);
            Fill(part);
            return part;
        }

        static Component Part(GameObject parent, string name, Type type, HashSet<Type> building)
        {
            var part = UiChild(parent, name).AddComponent(type);
            Fill(part, building);
            return part;
        }

        static GameObject UiChild(GameObject parent, string name)
        {
            var child = Child(parent, name);
            child.AddComponent<RectTransform>();
            return child;
        }

        // The scene's assets, one of each type.
        static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();

        /// <summary>
        /// A component as its scene or prefab file holds it: the references to the game's own
        /// screen components that it leaves unset are children holding such a component, filled
        /// the same way (the singletons stand on their own; the game's objects are set where the
        /// scene sets them), its assets are the scene's assets, a required component is the one
        /// beside it, object arrays are a few blank children, the rest as the serializer leaves
        /// it, and engine references are blanks.
        /// </summary>
        static void Fill(Component component, HashSet<Type> building = null)
        {
            building = building ?? new HashSet<Type>();
            building.Add(component.GetType());
            foreach (FieldInfo f in SerializedFields(component))
            {
                Type type = f.FieldType;
                if (f.GetValue(component) != null)
                    continue;
                if (type == typeof(GameObject[]))
                    f.SetValue(component, Enumerable.Range(0, 6).Select(i => Child(component.gameObject, f.Name + i)).ToArray());
                else if (type == typeof(Transform) || type == typeof(RectTransform))
                    f.SetValue(component, UiChild(component.gameObject, f.Name).transform);
                else if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly == typeof(Program).Assembly && !World(type)
                    && !type.IsAbstract && !building.Contains(type) && !IsSingleton(type))
                    f.SetValue(component, Part(component.gameObject, f.Name, type, building));
                else if (typeof(ScriptableObject).IsAssignableFrom(type) && type.Assembly == typeof(Program).Assembly && !type.IsAbstract)
                {
                    if (!assets.TryGetValue(type, out ScriptableObject asset))
                    {
                        assets[type] = asset = (ScriptableObject)typeof(Program).GetMethod("Asset", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type).Invoke(null, new object[] { null });
                        // An icon set's icons are blank.
                        foreach (FieldInfo icon in SerializedFields(asset).Where(i => i.FieldType == typeof(Sprite)))
                        {
                            var blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
                            blank.name = icon.Name;
                            icon.SetValue(asset, blank);
                        }
                    }
                    f.SetValue(component, asset);
                }
                else if (component.GetType().GetCustomAttributes<RequireComponent>(true).Any(r => r.m_Type0 == type))
                    f.SetValue(component, component.GetComponent(type));
            }
            building.Remove(component.GetType());
            // One tooltip key a blocking reason (progress, view only, district, money): none; a
            // panel unfolds in a fifth of a second.
            if (component is ButtonInteractableChange)
                Set(component, "keys", new List<string> { "", "", "", "" });
            if (component is UiCollapse collapse)
                collapse.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f));
            Serialized(component);
            Blanks(component);
        }

        static IEnumerable<FieldInfo> SerializedFields(object target)
        {
            for (Type t = target.GetType(); t != null && t.Assembly == typeof(Program).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
                        yield return f;
        }

        // The world's objects (the game's logic, units, map and cameras) are not parts of a screen.
        static bool World(Type type)
        {
            return new[] { typeof(LevelData), typeof(GameManager), typeof(CityTileMap), typeof(com.drarezo.operator112.units.Unit), typeof(com.drarezo.operator112.cameras.MapCamera) }
                .Any(t => type.Namespace != null && type.Namespace.StartsWith(t.Namespace));
        }

        static bool IsSingleton(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MonoBehaviourSingleton<>))
                    return true;
            return false;
        }
    }
}
