/*
 * Lets viewers vote on which incident spawns next. HandleFlow runs IncidentsCount rounds one after
 * another. In each round, InitVoting opens a poll on the configured vote service with the first
 * three IncidentIds as options, and the flow waits WaitGameTimeSeconds of gameplay time.
 * GetResultsAndSpawn then reads the counts and spawns the winning incident. DutyEnded stops every
 * coroutine on this component, which ends the flow.
 */
using com.drarezo.operator112.managers;
using com.drarezo.operator112.util;
using com.drarezo.utilities;
using com.drarezo.utilities.templates;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace com.drarezo.operator112.gamelogic.incidents
{
    /// <summary>
    /// The field names match the keys of the result JSON, since JsonUtility maps fields by name.
    /// </summary>
    [System.Serializable]
    public class TwitchVotes
    {
        public string token;

        public int votes_1;
        public int votes_2;
        public int votes_3;
    }

    public class TwitchIncidentGenerator : MonoBehaviour
    {
        private static string API_ENDPOINT { get { return Config.instance.devConfig.webService.votesApiAddress; } }

        public long IncidentsCount = 0;
        public string ChannelId = "";
        public string PIN = "";
        public List<string> IncidentIds = new List<string>();
        public float WaitGameTimeSeconds = 60f;

        public void DutyEnded()
        {
            StopAllCoroutines();
        }

        public void StartTwitchFlow()
        {
            Debug.Log("Starting Twitch flow");
            StartCoroutine(HandleFlow());
        }

        public IEnumerator HandleFlow()
        {
            // Each round decrements the count whether or not anything spawned, so failed or empty
            // votes still use up a round. A count of 0 or less runs no rounds.
            while (IncidentsCount > 0)
            {
                yield return StartCoroutine(InitVoting());

                yield return Utils.WaitByGameplayTime(WaitGameTimeSeconds);

                yield return StartCoroutine(GetResultsAndSpawn());
                IncidentsCount--;
            }
        }

        public IEnumerator InitVoting()
        {
            StringBuilder url = new StringBuilder();
            url.Append(API_ENDPOINT);
            url.Append("?action=poll");
            url.AppendFormat("&channelId={0}", ChannelId);
            url.AppendFormat("&pin={0}", PIN);
            // Needs at least three entries in IncidentIds. Option numbers in the query are
            // 1-based, while list indices are 0-based.
            for (int i = 0; i < 3; i++)
            {
                string option = IncidentIds[i];
                url.AppendFormat("&option_{0}={1}", i+1, option);
            }

            using (UnityWebRequest www = UnityWebRequest.Get(url.ToString()))
            {
                // Only completion of the poll request is awaited; its response is not read.
                yield return www.SendWebRequest();
            }

        }

        public IEnumerator GetResultsAndSpawn()
        {
            StringBuilder url = new StringBuilder();
            url.Append(API_ENDPOINT);
            url.Append("?action=result");
            url.AppendFormat("&channelId={0}", ChannelId);
            url.AppendFormat("&pin={0}", PIN);

            using (UnityWebRequest www = UnityWebRequest.Get(url.ToString()))
            {
                yield return www.SendWebRequest();
                // On an error or an unfinished request, the round ends without spawning.
                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogErrorFormat("Network error while getting results from Twitch: {0}", www.error);
                    yield break;
                }
                if (!www.isDone)
                {
                    Debug.LogError("Pending request while getting results from Twitch");
                    yield break;
                }

                string json = www.downloadHandler.text;
                TwitchVotes result = JsonUtility.FromJson<TwitchVotes>(json);

                int[] voting = new int[] { result.votes_1, result.votes_2, result.votes_3 };
                int sumVotes = result.votes_1 + result.votes_2 + result.votes_3;

                // With no votes nothing spawns. Example: votes of 2, 5 and 1 give index 1, so
                // IncidentIds[1] spawns.
                if (sumVotes > 0)
                {
                    // Takes the first index returned by AnyMaxIndex, which maps directly onto
                    // IncidentIds.
                    int maxIndex = voting.AnyMaxIndex().First();
                    string incidentID = IncidentIds[maxIndex];

                    yield return GameManager.instance.IncidentSpawner.SpawnIncident(incidentID, new CoroutineResponse<Incident>());
                }
                else
                {
                    Debug.Log("There were no votes for current incident set");
                }
            }
        }

    }

}
