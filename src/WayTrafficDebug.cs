/*
 * Holds per-direction traffic figures for one way so they can be inspected on a Unity component.
 * UpdateData takes a NavConnection and uses its isReverse flag to pick the forward or reverse set
 * of properties. It copies the connection's congestion list, real congestion, emission and
 * attraction values into that set. It also writes the summed congestion into that direction's
 * 30-slot ring buffer. GetCongestionHistory reads a buffer back in order from a given start index
 * as animation keyframes.
 */
using UnityEngine;
using System.Collections;
using com.drarezo.worldmaker.data;
using System.Collections.Generic;

public class WayTrafficDebug : MonoBehaviour {


    public NavConnection navFwd;
    public NavConnection navRev;


    public WayDebugDisplayMode mode;


    /// <summary>
    /// Header for displaying forward connection data.
    /// </summary>
    public float CongestionSumForward { get; private set; }

    /// <summary>
    /// Header for displaying reverse connection data.
    /// </summary>
    public float CongestionSumReverse { get; private set; }

    public float RealCongestionForward { get; private set; }

    public float RealCongestionReverse { get; private set; }

    public List<float> CongestionForward { get; private set; }

    public List<float> CongestionReverse { get; private set; }


    public float EmissionForward { get; private set; }

    public float EmissionReverse { get; private set; }

    public float AttractionForward { get; private set; }

    public float AttractionReverse { get; private set; }

    public float EffectiveAtrractionForward { get; private set; }

    public float EffectiveAttractionReverse { get; private set; }




    /// <summary>
    /// Length of both history ring buffers and of the sequence GetCongestionHistory yields.
    /// </summary>
    public static int HISTORY_LIMIT = 30;

    private float[] history = new float[HISTORY_LIMIT];

    /// <summary>
    /// Next slot to write in history. Once the buffer has filled, it also marks the oldest entry.
    /// </summary>
    private int hIndex = 0;

    public AnimationCurve congestionHistory = new AnimationCurve();

    private float[] revhistory = new float[HISTORY_LIMIT];

    private int revhIndex = 0;

    public AnimationCurve revCongestionHistory = new AnimationCurve();


    public void UpdateData(NavConnection nc)
    {
        float congestionSum = SumCongestion(nc);

        if (nc.isReverse)
        {
            // The list reference itself is stored, so later changes to nc.congestion show through
            // this property.
            CongestionReverse = nc.congestion;

            RealCongestionReverse = nc.carTrafficCongestion;

            CongestionSumReverse = congestionSum;

            EmissionReverse = nc.trafficEmission;

            AttractionReverse = nc.trafficAttraction;

            EffectiveAttractionReverse = nc.effectiveTrafficAttraction;

            revhistory[revhIndex] = congestionSum;

            // Advances the write slot and wraps it to 0 after 29 (29 becomes 0), so the oldest sum
            // is overwritten next.
            revhIndex = (revhIndex + 1) % 30;
        }
        else
        {
            CongestionForward = nc.congestion;

            RealCongestionForward = nc.carTrafficCongestion;

            CongestionSumForward = congestionSum;

            EmissionForward = nc.trafficEmission;

            AttractionForward = nc.trafficAttraction;

            EffectiveAtrractionForward = nc.effectiveTrafficAttraction;

            history[hIndex] = congestionSum;

            hIndex = (hIndex + 1) % 30;
        }

    }



    private float SumCongestion(NavConnection nc)
    {
        float sum = 0;
        // An empty congestion list gives a sum of 0.
        for (int i = 0; i < nc.congestion.Count; i++)
        {
            sum += nc.congestion[i];
        }
        return sum;
    }



    // Update is called once per frame
    public void Update () {
		
	}

    void OnDrawGizmosSelected()
    {

    }


    IEnumerable<Keyframe> GetCongestionHistory(int startIndex, float[] historyArray)
    {
        for (int i = 0; i < HISTORY_LIMIT; i++)
        {
            // The modulo wraps the read: start 25 reads slots 25..29, then 0..24. Passing the
            // write index yields oldest to newest at keyframe times 0..29.
            yield return new Keyframe(i, historyArray[(startIndex + i) % HISTORY_LIMIT]);
        }
    }
}
