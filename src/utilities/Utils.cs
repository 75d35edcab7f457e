/*
 * Helpers for coroutines and string handling that are shared by gameplay code: a readable
 * placeholder for empty keys, waits measured in game time that stop early when duty mode ends, and
 * the splitting of separator-delimited strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using System.Text.RegularExpressions;
using UnityEngine;

namespace com.drarezo.utilities {

	internal class Utils
	{
		public static string CheckKey(string key) {

			// Only the empty string is replaced; a null key fails this check and is returned
			// unchanged.
			if (string.Empty.Equals(key))
			{
				return "(empty key/ID)";
			}
			return key;
		}
		public static IEnumerator WaitByGameplayTime(float time)
		{
			// With time 1.0 and a steady delta of 0.25, the loop yields three times and the final
			// yield adds a fourth frame.
			while((time -= TimeController.GameTimeDelta) > 0 && MonoBehaviourSingleton<GameManager>.instance.GameMode == GameMode.DUTY){
				yield return null;
            }
            yield return null;
		}

		public static IEnumerator WaitByGameplayTime(float time, Func<bool> condition)
		{
			// The condition is checked first, so once it turns false the remaining time is no
			// longer counted down.
			while(condition() && (time -= TimeController.GameTimeDelta) > 0 && MonoBehaviourSingleton<GameManager>.instance.GameMode == GameMode.DUTY){
				yield return null;
            }
            yield return null;
		}

		public static string[] RemoveWhitespaceAndSeparateStrings(string compoundString, char separator) {
			if(compoundString == null)
				return null;
			// remove all whitespace
			compoundString = Regex.Replace(compoundString, @"\s+", string.Empty);

			// split by separator
			return compoundString.Split(separator);
		}
	}	
}
