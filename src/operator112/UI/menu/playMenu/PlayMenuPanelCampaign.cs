/*
 * Campaign panel: it initializes every CampaignButton beneath it, including inactive ones, and on
 * activation turns the view toward the Earth and the screen. Choosing an area marks the play as a
 * campaign and shows that area on the globe.
 */
using UnityEngine;

namespace com.drarezo.operator112.UI.menu.playMenu
{
    public class PlayMenuPanelCampaign : PlayMenuPanel
    {
        public override void Init(PlayMenu playMenu)
        {
            base.Init(playMenu);
            CampaignButton[] campaignBtns = GetComponentsInChildren<CampaignButton>(true);

            foreach (CampaignButton btn in campaignBtns)
            {
                btn.Init();
            }

        }

        public void ChooseArea(webservices.DistrictsData districtsData)
        {
            // Set so that StartGame later builds a campaign strategy; this panel never sets it
            // back to false.
            playMenu.CampaignPlay = true;
            playMenu.ShowOnEarth(districtsData);
        }

        public void EarthIdle()
        {
            playMenu.Earth.SetIdleState();
        }

        public void ShowDistricts(webservices.DistrictsData districtsData)
        {
            playMenu.ShowDistricts(districtsData);
        }

        public override void Activate(PlayMenuPanel openedBy)
        {
            base.Activate(openedBy);
            playMenu.CenterOnEarth();
            playMenu.CenterOnScreen();
        }
    }
}
