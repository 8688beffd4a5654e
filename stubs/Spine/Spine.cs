// Stand-in for the spine-csharp runtime (Spine skeletal animation; not available here), only what src/Spine lacks.
// Nothing is posed or drawn: skeleton data, skins and animations are plain objects (an animation is a name, a
// duration and its keyed events). AnimationState runs track entries in time: user events fire when their time is
// passed, Complete fires at the end of each play (every loop for looping entries), End when an entry is replaced
// or cleared; queued entries (AddAnimation) start after their delay.
// Choice for a missing animation: Spine throws when SetAnimation/AddAnimation get a name the skeleton data lacks.
// Here the call does nothing and returns null, because the callers that pass names (TransitBundleLoader,
// RepairBackgroundController, StoreRestoreSpineController, AfloatScreen, RepellerController) do not guard with
// FindAnimation, and skeleton data from the blank asset bundles has no animations at all; the callers that pass
// Animation objects check FindAnimation's null first.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[0];
        public int Count => Items.Length;

        public void Add(T item)
        {
            Array.Resize(ref Items, Items.Length + 1);
            Items[Items.Length - 1] = item;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EventData
    {
        public EventData(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class Event
    {
        public Event(float time, EventData data) { Time = time; Data = data; }
        public float Time { get; }
        public EventData Data { get; }
        public override string ToString() => Data.Name;
    }

    public class Animation
    {
        public Animation(string name, float duration) { Name = name; Duration = duration; }
        public string Name { get; }
        public float Duration { get; set; }
        // The keyed user events, by time within the animation.
        public List<Event> Events { get; } = new List<Event>();
        public override string ToString() => Name;
    }

    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class SkeletonData
    {
        public string Name { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        internal ExposedList<Skin> skins = new ExposedList<Skin>();
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

        public Animation FindAnimation(string animationName)
        {
            foreach (var animation in Animations)
                if (animation.Name == animationName)
                    return animation;
            return null;
        }
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data) { Data = data; }
        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }

        public void SetSkin(Skin newSkin) { Skin = newSkin; }

        // No bones or slots are posed here, so there is no pose to reset.
        public void SetSlotsToSetupPose() { }
    }

    public class AtlasPage
    {
    }

    public delegate void TrackEntryDelegate(TrackEntry trackEntry);
    public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

    public class TrackEntry
    {
        internal float lastTime = -1f;
        internal bool completed;

        public Animation Animation { get; internal set; }
        public int TrackIndex { get; internal set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        public TrackEntry Next { get; internal set; }

        public event TrackEntryDelegate End, Complete;
        public event TrackEntryEventDelegate Event;

        internal void OnEnd() => End?.Invoke(this);
        internal void OnComplete() => Complete?.Invoke(this);
        internal void OnEvent(Event e) => Event?.Invoke(this, e);

        public override string ToString() => Animation?.Name ?? "<none>";
    }

    public class AnimationState
    {
        private static readonly Animation EmptyAnimation = new Animation("<empty>", 0f);

        public AnimationState(SkeletonData data) { Data = data; }

        public SkeletonData Data { get; }
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();
        public float TimeScale { get; set; } = 1f;

        public event TrackEntryDelegate End, Complete;
        public event TrackEntryEventDelegate Event;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = Data?.FindAnimation(animationName);
            return animation == null ? null : SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            ClearTrack(trackIndex);
            var entry = new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop };
            Tracks.Items[trackIndex] = entry;
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = Data?.FindAnimation(animationName);
            return animation == null ? null : AddAnimation(trackIndex, animation, loop, delay);
        }

        // delay counts from the start of the previous entry; zero or less means after its end, plus the delay.
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var last = Current(trackIndex);
            if (last == null)
                return SetAnimation(trackIndex, animation, loop);
            while (last.Next != null)
                last = last.Next;
            var entry = new TrackEntry { Animation = animation, TrackIndex = trackIndex, Loop = loop };
            entry.Delay = delay <= 0f ? Math.Max(0f, last.Animation.Duration + delay) : delay;
            last.Next = entry;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration) => SetAnimation(trackIndex, EmptyAnimation, false);

        public void ClearTrack(int trackIndex)
        {
            var current = Current(trackIndex);
            if (current == null)
                return;
            Tracks.Items[trackIndex] = null;
            FireEnd(current);
        }

        public void Update(float delta)
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                var entry = Tracks.Items[i];
                if (entry == null)
                    continue;
                entry.TrackTime += delta * entry.TimeScale * TimeScale;
                Play(entry);
                var next = entry.Next;
                if (next != null && Tracks.Items[i] == entry && entry.TrackTime >= next.Delay)
                {
                    next.TrackTime = entry.TrackTime - next.Delay;
                    Tracks.Items[i] = next;
                    FireEnd(entry);
                }
            }
        }

        // Fires the user events and completions the entry passed between prev and its track time.
        private void Play(TrackEntry entry)
        {
            float now = entry.TrackTime, duration = entry.Animation.Duration;
            float from = entry.lastTime;
            entry.lastTime = now;
            if (duration <= 0f)
            {
                if (entry.Loop || !entry.completed)
                    FireComplete(entry);
                return;
            }
            int lastLoop = entry.Loop ? (int)(now / duration) : 0;
            for (int loop = Math.Max(0, (int)(Math.Max(from, 0f) / duration)); loop <= lastLoop; loop++)
            {
                foreach (var e in entry.Animation.Events)
                {
                    float at = loop * duration + e.Time;
                    if (at > from && at <= now && Tracks.Items[entry.TrackIndex] == entry)
                        FireEvent(entry, e);
                }
                float end = (loop + 1) * duration;
                if (end > from && end <= now && !entry.completed && Tracks.Items[entry.TrackIndex] == entry)
                {
                    entry.completed = !entry.Loop;
                    FireComplete(entry);
                }
            }
        }

        private TrackEntry Current(int trackIndex)
        {
            while (Tracks.Count <= trackIndex)
                Tracks.Add(null);
            return Tracks.Items[trackIndex];
        }

        private void FireEnd(TrackEntry entry) { entry.OnEnd(); End?.Invoke(entry); }
        private void FireComplete(TrackEntry entry) { entry.completed |= !entry.Loop; entry.OnComplete(); Complete?.Invoke(entry); }
        private void FireEvent(TrackEntry entry, Event e) { entry.OnEvent(e); Event?.Invoke(entry, e); }
    }
}
