/*
 * Fetches a random district from a web service. On success it switches the game into management
 * with a junior, single-area start; on any failure it returns to the main menu. OnStateEnter hides
 * the menu camera and runs Randomize as a coroutine on the GameStateManager, because the request
 * spans several frames.
 */
using com.drarezo.operator112.gameStates;
using com.drarezo.operator112.gameStates.startGame;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.managers_;
using com.drarezo.operator112.webservices;
using com.drarezo.utilities;
using System;
using System.Collections;
using UnityEngine;

namespace com.drarezo.operator112.gameStates
{
public class LoadRandomDistrictState : GameState
{
    public LoadRandomDistrictState() { }

    public override void OnStateEnter()
    {
        MonoBehaviourSingleton<CameraManager>.instance.MenuCamera.gameObject.SetActive(false);
        MonoBehaviourSingleton<GameStateManager>.instance.StartCoroutine(Randomize());
    }

    public IEnumerator Randomize()
    {
        WebServiceManagerRoutines webServiceManager = new WebServiceManagerRoutines();
        webServiceManager.InitializeAddresses();

        WebServiceManagerRoutines.Response response = new WebServiceManagerRoutines.Response();
        
        // Times the request in milliseconds from realtimeSinceStartup. The logged value is
        // multiplied by 1000 again, so 250 ms elapsed is passed as 250000.
        long start = (long)(Time.realtimeSinceStartup * 1000);
        yield return webServiceManager.RandomDistrictService(response);
        long elapsed = (long)(Time.realtimeSinceStartup * 1000) - start;
        MonoBehaviourSingleton<GameStateManager>.instance.GaV4.LogTiming(GAV4.Category.ClientRequests, elapsed * 1000, "Random", "");

        DistrictsData districtsData = null;
        try
        {
            districtsData = Serializer.ParseJsonFast<DistrictsData>(response.request.downloadHandler.text);
            // A non-zero status is handled like a parse failure. The throw lands in the catch,
            // which only logs, and the check below then sends the game to the menu.
            if (districtsData.status != 0)
                throw new Exception();
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning("Random service failed: " + ex.StackTrace);
        }

        // On failure the game goes back to the main menu, which turns the menu camera on again.
        if (districtsData != null && districtsData.status == 0)
        {
            Debug.Log("Generating random district: "+districtsData.areas[0].Name+" "+ districtsData.areas[0].id);
            // Only the first area becomes the playable district. The full district data is passed
            // alongside it to the start strategy.
            DistrictsData twinkedDistrictsData = new DistrictsData() { areas = new DistrictBounds[] { districtsData.areas[0] }, climate = districtsData.climate, lat = districtsData.lat, lon = districtsData.lon, countryIncidents = districtsData.countryIncidents };
            StartGameStrategy startGameStrategy=new StartOnNewCityArea(twinkedDistrictsData, districtsData, LevelData.CareerStage.JUNIOR);
            MonoBehaviourSingleton<GameStateManager>.instance.SetState(new ManagementState(startGameStrategy, true, ManagementState.GAMEPLAY_SCENE));

        }
        else
        {
            MonoBehaviourSingleton<GameStateManager>.instance.SetState(new MainMenuState());
        }

    }

        
}
}
