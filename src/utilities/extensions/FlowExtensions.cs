using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.utilities.extensions
{
	internal static class FlowExtensions
	{
		/// <summary>
		/// Calls every handler, even after one throws: each exception is logged. A null event does
		/// nothing.
		/// </summary>
		public static void IvokeWithCatch(this Action action)
		{
			if (action == null)
			{
				return;
			}
			foreach (Delegate handler in action.GetInvocationList())
			{
				try
				{
					((Action)handler)();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>
		/// Runs nested enumerators in place: a yielded IEnumerator is stepped through to its end
		/// before the outer one goes on, and only the other values come out.
		/// </summary>
		public static IEnumerator Flatten(this IEnumerator enumerator)
		{
			var stack = new Stack<IEnumerator>();
			stack.Push(enumerator);
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
				}
				else if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
				}
				else
				{
					yield return top.Current;
				}
			}
		}
	}
}
