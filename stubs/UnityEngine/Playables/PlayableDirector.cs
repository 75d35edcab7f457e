// Stand-in for UnityEngine.Playables' PlayableDirector: plays its asset's graph in scaled game time, calling the clips' behaviours, and stops (raising stopped) at the end. A new director's extrapolation is None, so a timeline ends; it plays on activation only when the scene sets playOnAwake.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    /// <summary>
    /// Play builds the graph on first use, which resets time to initialTime and calls OnGraphStart
    /// on every node, then hooks Tick to Host.FrameStarted. Each tick adds the Time.time change
    /// since the last tick to time, but frames that are paused, inactive or root-paused add
    /// nothing. A clip's behaviour gets OnBehaviourPlay when time enters [start, end), ProcessFrame
    /// with its track's binding on each frame, and OnBehaviourPause when time leaves that range or
    /// the graph is destroyed. The handler unhooks itself only once the director is destroyed or
    /// its graph is gone.
    /// </summary>
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        readonly Dictionary<string, Object> references = new Dictionary<string, Object>();
        PlayableGraph graph;
        bool playing, ticking;
        float lastTick;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public bool playOnAwake { get; set; }
        public double initialTime { get; set; }
        public double time { get; set; }
        public PlayableGraph playableGraph => graph;

        public double duration
        {
            get
            {
                double d = playableAsset != null ? playableAsset.duration : 0;
                return double.IsInfinity(d) ? 0 : d;
            }
        }

        public PlayState state => playing && graph.IsValid() && graph.data.root?.state != PlayState.Paused ? PlayState.Playing : PlayState.Paused;

        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out Object v) ? v : null;
        public void SetReferenceValue(string id, Object value) => references[id] = value;
        public Object GetReferenceValue(string id, out bool idValid)
        {
            idValid = references.TryGetValue(id, out Object v);
            return v;
        }

        internal void Activated()
        {
            if (playOnAwake && enabled) Play();
        }

        public void Play()
        {
            if (playableAsset == null) return;
            if (!graph.IsValid())
            {
                time = initialTime;
                BuildGraph();
            }
            if (playing) return;
            playing = true;
            if (!ticking)
            {
                ticking = true;
                lastTick = Time.time;
                Host.FrameStarted += Tick;
            }
        }

        public void Pause()
        {
            if (!playing) return;
            playing = false;
        }

        public void Resume()
        {
            if (graph.IsValid()) Play();
        }

        public void Stop()
        {
            bool wasValid = graph.IsValid();
            DestroyGraph();
            playing = false;
            time = initialTime;
            if (wasValid) stopped?.Invoke(this);
        }

        public void Evaluate()
        {
            if (!graph.IsValid()) BuildGraph();
            EvaluateAt(time, 0f);
        }

        public void RebuildGraph()
        {
            if (graph.IsValid()) { DestroyGraph(); BuildGraph(); }
        }

        void BuildGraph()
        {
            graph = new PlayableGraph(new PlayableGraph.Data { resolver = this });
            graph.data.root = ((IPlayable)playableAsset.CreatePlayable(graph, gameObject)).Node;
            foreach (PlayableNode node in graph.data.nodes.ToArray())
                node.behaviour?.OnGraphStart(new Playable(node));
        }

        void DestroyGraph()
        {
            if (!graph.IsValid()) return;
            var data = graph.data;
            foreach (PlayableNode node in data.active)
                node.behaviour?.OnBehaviourPause(new Playable(node), default);
            data.active.Clear();
            foreach (PlayableNode node in data.nodes)
                node.behaviour?.OnGraphStop(new Playable(node));
            data.valid = false;
            graph = default;
        }

        void EvaluateAt(double t, float deltaTime)
        {
            var data = graph.data;
            var frame = new FrameData { deltaTime = deltaTime };
            if (data.root != null) data.root.time = t;
            if (data.clips.Count == 0 && data.root?.behaviour != null)
                data.root.behaviour.ProcessFrame(new Playable(data.root), frame, null);
            foreach (var (clip, track, node) in data.clips.ToArray())
            {
                if (!graph.IsValid()) return;
                var playable = new Playable(node);
                if (t >= clip.start && t < clip.end)
                {
                    node.time = t - clip.start;
                    if (data.active.Add(node)) node.behaviour?.OnBehaviourPlay(playable, frame);
                    node.behaviour?.ProcessFrame(playable, frame, GetGenericBinding(track));
                }
                else if (data.active.Remove(node))
                {
                    node.time = Math.Min(Math.Max(t - clip.start, 0), clip.duration);
                    node.behaviour?.OnBehaviourPause(playable, frame);
                }
            }
        }

        void Tick()
        {
            try { Advance(); } catch (Exception e) { Debug.LogException(e); }
        }

        void Advance()
        {
            if (this == null || !graph.IsValid() || !playing)
            {
                if (this == null || !graph.IsValid()) { ticking = false; Host.FrameStarted -= Tick; }
                lastTick = Time.time;
                return;
            }
            float dt = Time.time - lastTick;
            lastTick = Time.time;
            if (!isActiveAndEnabled || graph.data.root?.state == PlayState.Paused) return;
            time += dt;
            double end = duration;
            if (time >= end)
            {
                if (extrapolationMode == DirectorWrapMode.None) { EvaluateAt(end, dt); Stop(); return; }
                time = extrapolationMode == DirectorWrapMode.Loop && end > 0 ? time % end : end;
            }
            EvaluateAt(time, dt);
        }
    }
}
