/*
 * Shows a star rating for a finished call and sends the chosen rating once per call id.
 * TurnOnIfNeed shows the stars only when the dev config allows it and the id is not already in the
 * player config's rated list; star buttons set starsSelect; TurnOff records the id, saves the
 * player config and starts the HTTP send when at least one star was picked, then hides the object.
 */
using System.Text;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.operator112.utils;

using Debug = UnityEngine.Debug;

namespace com.drarezo.operator112.UI {
    public class CallStars : MonoBehaviour {
	    [SerializeField]
	    private Image[] stars;

	    [SerializeField]
	    private Button[] buttons;
	    
	    private int starsSelect;

	    private string conversecionId;
	    
	    private Coroutine sending;
	    
	    private void Awake() {
		    for (var i = 0; i < buttons.Length; i++) {
			    // Copies the loop index so each button's lambda keeps its own value rather than
			    // the final i.
			    var ii = i;
			    ButtonAssignment.Assign(buttons[i], () => OnClickStar(ii));
		    }
	    }
	    

	    public void TurnOnIfNeed(string _conversecionId) {
		    if (string.IsNullOrEmpty(_conversecionId)) {
			    Debug.LogWarning("Call stats will not be shown, because given conversation id is null");
			    return;
		    }

			// Resets the selection so a TurnOff without any click records and sends nothing.
			starsSelect = 0;
		    for (var i = 0; i < stars.Length; i++) {
			    stars[i].enabled = false;
		    }

		    var flag = true;
		    if (Config.instance.devConfig.viewStarsOnEndCall == false) {
			    flag = false;
		    }
		    

		    if (Config.instance.playerConfig.idCallsRatingStars.Contains(_conversecionId)) {
			    Debug.LogFormat("Rating not showing because you already rated this call conversecionId={0}", _conversecionId);
			    flag = false;
		    }


		    if (flag) {
			    conversecionId = _conversecionId;
			    gameObject.SetActive(true);
		    }
		    
	    }
	    

	    public void TurnOff() {
		    if (!string.IsNullOrEmpty(conversecionId) && starsSelect > 0) {
			    
			    if (Config.instance.playerConfig.idCallsRatingStars.Contains(conversecionId)) {
				    Debug.LogError("Config.instance.playerConfig.idCallsRatingStars shoud not contais this id");
			    }
			    Config.instance.playerConfig.idCallsRatingStars.Add(conversecionId);
			    Config.instance.SavePlayerConfig();
		    }

		    if (!string.IsNullOrEmpty(conversecionId) && starsSelect > 0) {
			    // Started on GameManager because this object is deactivated just below, which
			    // would stop a coroutine it owned; the coroutine runs up to its first yield at
			    // once, so the URL reads conversecionId before it is set to null.
			    sending = GameManager.instance.StartCoroutine(SendHttpRequest());
		    }
		    
		    gameObject.SetActive(false);
		    conversecionId = null;
		    
		}

		private IEnumerator SendHttpRequest() {
			var deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
			var url = new StringBuilder();			
			url.Append(Config.instance.devConfig.webService.viewStarsOnEndCallwwwRequestAdres);
			url.Append("?rate=" + starsSelect);
			url.Append("&call=" + conversecionId);
			url.Append("&session=" + utilities.crypto.Rot13.Transform(deviceUniqueIdentifier));
			var gaV4 = managers_.GameStateManager.instance;
			if (gaV4 != null && gaV4.GaV4 != null) {
				gaV4.GaV4.LogEvent(
					"RateCall",
					conversecionId,
					"stars",
					starsSelect
				);
			}
			
			// Failures are only logged; the id already sits in the rated list either way.
			using (UnityWebRequest www = UnityWebRequest.Get(url.ToString())) {
				yield return www.SendWebRequest();
				
				if(www.isNetworkError || www.isHttpError) {
					Debug.LogErrorFormat("Network error send call stars Rating {0}", www.error);
					yield break;
				}
				
				if (www.isDone == false) {
					yield break;
				}

				if (www.isDone) {
					Debug.Log("ok Send rating call");
					
				}
				
			}
		}

	    private void OnClickStar(int indexClick) {
		    if (indexClick > stars.Length) {
			    Debug.LogError("indexCount to be shoud not happend");
		    }

		    for (var i = 0; i < stars.Length; i++) {
			    stars[i].enabled = false;
		    }

		    // Enables stars 0 through indexClick, so clicking the third button, index 2, lights
		    // three stars and sets starsSelect to 3.
		    for (int i = 0; i <= indexClick; i++) {
			    stars[i].enabled = true;
		    }

			starsSelect = indexClick + 1;


	    }
    }
}
