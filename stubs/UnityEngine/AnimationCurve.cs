// Stand-in for UnityEngine's AnimationCurve: keys sorted by time, evaluated as cubic Hermite segments, clamped outside.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		readonly List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve() { }

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get => m_Keys.ToArray();
			set
			{
				m_Keys.Clear();
				if (value != null) m_Keys.AddRange(value);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => m_Keys.Count;

		public Keyframe this[int index] => m_Keys[index];

		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
			if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
			m_Keys.Insert(i, key);
			return i;
		}

		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i >= 0) SmoothTangents(i);
			return i;
		}

		void SmoothTangents(int i)
		{
			Keyframe k = m_Keys[i];
			float slope = 0f;
			bool hasPrev = i > 0, hasNext = i < m_Keys.Count - 1;
			float prev = hasPrev ? (k.value - m_Keys[i - 1].value) / (k.time - m_Keys[i - 1].time) : 0f;
			float next = hasNext ? (m_Keys[i + 1].value - k.value) / (m_Keys[i + 1].time - k.time) : 0f;
			if (hasPrev && hasNext) slope = (prev + next) * 0.5f;
			else if (hasPrev) slope = prev;
			else if (hasNext) slope = next;
			k.inTangent = k.outTangent = slope;
			m_Keys[i] = k;
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0) return 0f;
			// Times outside the keys always clamp to the end values; the library does this only
			// under its default wrap mode and can loop or ping-pong through preWrapMode and
			// postWrapMode, which this class lacks.
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 0;
			while (m_Keys[i + 1].time < time) i++;
			Keyframe a = m_Keys[i], b = m_Keys[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
