// Stand-in for the Spine runtime (Spine, Spine.Unity): host-given skeleton data, animation tracks advanced each frame, events and completion callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[0];
		public int Count;

		internal void EnsureCount(int count)
		{
			if (Items.Length < count) Array.Resize(ref Items, Math.Max(count, Items.Length * 2));
			if (Count < count) Count = count;
		}
	}

	public class EventData
	{
		public string Name { get; private set; }
		public EventData(string name) { Name = name; }
	}

	public class Event
	{
		public EventData Data { get; private set; }
		public float Time { get; private set; }
		public Event(float time, EventData data) { Time = time; Data = data; }
	}

	public class Animation
	{
		public string Name { get; private set; }
		public float Duration { get; private set; }
		internal readonly List<Event> events = new List<Event>();
		public Animation(string name, float duration) { Name = name; Duration = duration; }
	}

	public class SkeletonData
	{
		public readonly List<Animation> Animations = new List<Animation>();
		public readonly List<string> BoneNames = new List<string>();

		public SkeletonData AddAnimation(string name, float duration, params (string name, float time)[] events)
		{
			var a = new Animation(name, duration);
			foreach (var e in events) a.events.Add(new Event(e.time, new EventData(e.name)));
			a.events.Sort((x, y) => x.Time.CompareTo(y.Time));
			Animations.RemoveAll(x => x.Name == name);
			Animations.Add(a);
			return this;
		}

		public SkeletonData AddBone(string name)
		{
			BoneNames.Add(name);
			return this;
		}

		public Animation FindAnimation(string name) { return Animations.Find(a => a.Name == name); }
	}

	public class Bone
	{
		public string Name { get; private set; }
		public float Rotation { get; set; }
		public float Y { get; set; }
		public Bone(string name) { Name = name; }
	}

	public class Skeleton
	{
		public SkeletonData Data { get; private set; }
		public readonly List<Bone> Bones = new List<Bone>();
		public bool FlipX { get; set; }
		public float R { get; set; } = 1f;
		public float G { get; set; } = 1f;
		public float B { get; set; } = 1f;
		public float A { get; set; } = 1f;

		public Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (var n in data.BoneNames) Bones.Add(new Bone(n));
		}

		public Bone FindBone(string name) { return Bones.Find(b => b.Name == name); }

		public void SetColor(Color c) { R = c.r; G = c.g; B = c.b; A = c.a; }
	}

	public class TrackEntry
	{
		public Animation Animation { get; internal set; }
		public float Time { get; set; }
		public float EndTime { get { return Animation.Duration; } }
		public float TimeScale { get; set; } = 1f;
		public bool Loop { get; set; }
		public bool clearOnComplete = true;
		internal bool completed;
	}

	public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
	public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

	public class AnimationState
	{
		readonly SkeletonData data;
		public ExposedList<TrackEntry> Tracks { get; private set; } = new ExposedList<TrackEntry>();
		public event EventDelegate Event;
		public event CompleteDelegate Complete;

		public AnimationState(SkeletonData data) { this.data = data; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop, float timeScale = 1f)
		{
			var animation = data.FindAnimation(animationName);
			if (animation == null) throw new ArgumentException("Animation not found: " + animationName);
			var entry = new TrackEntry { Animation = animation, Loop = loop, TimeScale = timeScale };
			Tracks.EnsureCount(trackIndex + 1);
			Tracks.Items[trackIndex] = entry;
			return entry;
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < Tracks.Count) Tracks.Items[trackIndex] = null;
		}

		public void ClearTracks()
		{
			for (int i = 0; i < Tracks.Count; i++) Tracks.Items[i] = null;
		}

		public void Update(float delta)
		{
			for (int i = 0; i < Tracks.Count; i++) {
				var e = Tracks.Items[i];
				if (e != null) Advance(i, e, delta);
			}
		}

		void Advance(int track, TrackEntry e, float delta)
		{
			float from = e.Time, to = from + delta * e.TimeScale, d = e.EndTime;
			e.Time = to;
			if (to <= from) return;
			if (e.Loop && d > 0f) {
				for (int cycle = (int)MathF.Floor(from / d); ; cycle++) {
					float start = cycle * d;
					Fire(track, e, from - start, to - start, false);
					if (start + d > to || GetCurrent(track) != e) return;
					e.completed = true;
					Complete?.Invoke(this, track, cycle + 1);
				}
			}
			bool ends = from < d && to >= d;
			Fire(track, e, from, to, ends);
			if (!ends || GetCurrent(track) != e) return;
			e.completed = true;
			Complete?.Invoke(this, track, 1);
			if (e.clearOnComplete && GetCurrent(track) == e) Tracks.Items[track] = null;
		}

		void Fire(int track, TrackEntry e, float from, float to, bool includeEnd)
		{
			foreach (var ev in e.Animation.events) {
				if (GetCurrent(track) != e) return;
				if (ev.Time >= from && (ev.Time < to || (includeEnd && ev.Time <= to))) Event?.Invoke(this, track, ev);
			}
		}
	}
}

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonData skeletonData;
		public Skeleton skeleton;
		public bool renderWhenDisabled;

		public Skeleton Skeleton { get { return skeleton; } }

		public virtual void Initialize(bool overwrite)
		{
			if (skeletonData != null && (overwrite || skeleton == null)) skeleton = new Skeleton(skeletonData);
		}

		public virtual void Awake() { Initialize(true); }

		/// <summary>
		/// This is empty in this stub, so no mesh is built or drawn. Spine's SkeletonRenderer
		/// rebuilds its mesh in LateUpdate.
		/// </summary>
		public virtual void LateUpdate() { }
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public Spine.AnimationState state;
		public float timeScale = 1f;
		public string _animationName;

		public override void Initialize(bool overwrite)
		{
			bool fresh = skeletonData != null && (overwrite || state == null);
			base.Initialize(overwrite);
			if (!fresh) return;
			state = new Spine.AnimationState(skeletonData);
			if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, true);
		}

		public string AnimationName {
			get {
				if (state == null) return _animationName;
				var e = state.GetCurrent(0);
				return e == null ? null : e.Animation.Name;
			}
			set {
				if (state == null) { _animationName = value; return; }
				if (AnimationName == value) return;
				_animationName = value;
				// Here and in Initialize the animation on track 0 always loops in this stub, while
				// Spine's SkeletonAnimation passes its loop field.
				if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
				else state.SetAnimation(0, value, true);
			}
		}

		public Color Color {
			get { return skeleton == null ? Color.white : new Color(skeleton.R, skeleton.G, skeleton.B, skeleton.A); }
			set { if (skeleton != null) skeleton.SetColor(value); }
		}

		public float Alpha {
			get { return skeleton == null ? 1f : skeleton.A; }
			set { if (skeleton != null) skeleton.A = value; }
		}

		public void Update()
		{
			if (state == null) Initialize(false);
			// Only the animation state is advanced here. Spine's SkeletonAnimation also applies
			// the state to the skeleton and updates world transforms, so in this stub bones never
			// move from animation.
			if (state != null) state.Update(Time.deltaTime * timeScale);
		}
	}

	public class WaitForSpineAnimationComplete : IEnumerator
	{
		readonly TrackEntry entry;
		public WaitForSpineAnimationComplete(TrackEntry entry) { this.entry = entry; }
		public object Current { get { return null; } }
		public bool MoveNext() { return entry != null && !entry.completed; }
		public void Reset() { }
	}
}
