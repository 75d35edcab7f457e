/*
 * Picks elements at random with probability proportional to a score, keeping a running list of
 * cumulative scores alongside the elements. Add appends the element and its cumulative sum, so
 * each score is computed once. RandomElementByBias scales a bias in [0, 1) by the total and
 * binary-searches for the first cumulative sum above it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using com.drarezo.utilities.extensions;

using UnityEngine;

namespace com.drarezo.utilities.collections
{
    public class WeightedSet<T>
    {
        Func<T, float> scoringFunc;
        List<T> elements = new List<T>();
        List<float> partialSums = new List<float>(); /* partial sums of weights */

        public WeightedSet(Func<T, float> scoringFunc)
        {
            // The function is stored as given here, while the other constructor wraps it to reject
            // negative scores.
            this.scoringFunc = scoringFunc;
        }

        public WeightedSet(IEnumerable<T> es, Func<T,float> scoringFunc)
        {
            this.scoringFunc = WrapProtectorFunc(scoringFunc);
            AddRange(es);
        }

        public int Count
        {
            get
            {
                return elements.Count;
            }
        }

        public List<T> Elements {
            get
            {
                // Returns the internal list; adding to it directly bypasses partialSums and leaves
                // the two out of step.
                return elements;
            }
        }

        private Func<T, float> WrapProtectorFunc(Func<T,float> scoringFunc)
        {
            return (T x) =>
            {
                var score = scoringFunc(x);
                if (score < 0)
                {
                    throw new Exception("Cannot add negative number to weighted set");
                }
                return score;
            };

        }

        public void Add(T e)
        {
            elements.Add(e);

            //create partial sums
            if (partialSums.Count == 0)
            {
                partialSums.Add(scoringFunc(e));
            }
            else
            {
                // E.g. scores 2, 0, 3 give partial sums 2, 2, 5.
                partialSums.Add(partialSums[partialSums.Count - 1] + scoringFunc(e));
            }
        }

        public void AddRange(IEnumerable<T> es)
        {
            foreach (T e in es)
            {
                Add(e);
            }
        }
        
        public T RandomElement()
        {
            float bias = UnityEngine.Random.value;

            // Unity's Random.value can return 1; it is redrawn so bias lies in [0, 1).
            while (bias == 1f)
            {
                bias = UnityEngine.Random.value;
            }

            return RandomElementByBias(bias);
        }

        public T RandomElementByBias(float bias)
        {
            int beg = 0;
            int end = partialSums.Count - 1;
            /* empty */
            if (end < beg)
            { 
                return default(T);
            }

            float randomSelectedValue = bias * partialSums[end];

            // With every score zero the choice falls back to an unweighted pick over the elements.
            if (partialSums[end] == 0)
            {
                return elements.RandomElement();
            }

            /* greater or equal to scoreSpan[beg] and less than scoreSpan[end]*/
            while (beg != end)
            {
                int mid = (beg + end) / 2;

                /* choose item in bottom half */
                if (randomSelectedValue < partialSums[mid])
                {
                    // mid stays a candidate because its sum is above the target.
                    end = mid;
                }
                /* choose item from top half */
                else
                {
                    beg = mid + 1;
                }
            }

            // With sums 2, 2, 5 and bias 0.5 the target is 2.5; mid 1 has 2, not above 2.5, so beg
            // becomes 2 and the third element is returned. A zero-score element is never chosen
            // while the total is positive, because its sum equals its predecessor's.
            return elements[beg];
        }
    }
}
