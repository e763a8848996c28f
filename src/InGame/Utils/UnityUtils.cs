/*
 * Static helpers for Unity components, NGUI scroll views and panels, random numbers and sequences.
 * UnityUtils copies components field by field through reflection, keeps a server-synced clock
 * running as a coroutine, reads NGUI scroll positions and draws normally distributed floats. Utils
 * adds seeded random draws and clamping, and LinqEx adds sequence operators that pick the element
 * with the smallest key or split a sequence by a predicate. Each RandomNormal keeps its own static
 * spare value, so calls to one generator affect the next result of that same generator.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

using Lanes;
using ServiceMessages;


namespace InGame.Utils
{
    public static class UnityUtils
    {
        /// <summary>
        /// Shallow copy: each field that reflection finds on source's runtime type is read from
        /// source and written to target, so reference fields end up shared. Target must have every
        /// one of those fields, or SetValue throws.
        /// </summary>
        public static void Clone<T>(T source, T target)
        {
            FieldInfo[] fields = source.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i].SetValue(target, fields[i].GetValue(source));
            }
        }

        /// <summary>
        /// Adds a fresh T to gameObject and overwrites its fields with those of comp through Clone.
        /// </summary>
        public static T CopyComponent<T>(T comp, UnityEngine.GameObject gameObject) where T : UnityEngine.Behaviour
        {
            T copy = gameObject.AddComponent<T>();
            Clone(comp, copy);
            return copy;
        }

        /// <summary>
        /// Copies comp onto gameObject and then destroys the original; Unity runs Destroy at the
        /// end of the frame, so comp still exists for the rest of this one.
        /// </summary>
        public static T MoveComponent<T>(T comp, UnityEngine.GameObject gameObject) where T : UnityEngine.Behaviour
        {
            T copy = CopyComponent(comp, gameObject);
            UnityEngine.GameObject.Destroy(comp);
            return copy;
        }

        /// <summary>
        /// Contract that RefreshTimes relies on: HaveServerTimestamp must become true once
        /// OnMsgServerTime has handled the "QuestsNow" reply, and RefreshingTime keeps the outer
        /// loop alive.
        /// </summary>
        public interface RefreshableTimer
        {
            bool HaveServerTimestamp { get; }
            DateTime ServerTimestamp { get; set; }
            bool RefreshingTime { get; }
            void OnMsgServerTime(Message m);
        }

        /// <summary>
        /// Advances self.ServerTimestamp by measured real time and asks the server for a fresh time
        /// about every refreshTimeFromServer seconds. With refreshTimeFromServer 10 and
        /// refreshTimeInClient 1, the inner loop runs about ten times, each adding roughly 1s to
        /// the timestamp. If sinceLastUpdate reaches 10.05, then 0.05 carries into the next round.
        /// The coroutine ends as soon as onTimeUpdate returns false.
        /// </summary>
        public static IEnumerator RefreshTimes
            (this RefreshableTimer self, Func<bool> onTimeUpdate, float refreshTimeFromServer, float refreshTimeInClient)
        {
            // On first use, nothing starts until a server timestamp has arrived; the handler is
            // subscribed before the request is sent so that the reply cannot be missed.
            if (!self.HaveServerTimestamp)
            {
                ClientSession.instance.OnMessage += self.OnMsgServerTime;
                ClientSession.instance.Send("QuestsNow");
                while (!self.HaveServerTimestamp)
                {
                    yield return null;
                }
            }
            
            Stopwatch watch = new Stopwatch();
            float sinceLastUpdate = 0;
            float refreshTimeDelta = 0;
            while (self.RefreshingTime)
            {
                while (sinceLastUpdate < refreshTimeFromServer)
                {
                    // The stopwatch covers both onTimeUpdate and the wait, so the timestamp moves
                    // by the time that really passed rather than by refreshTimeInClient alone.
                    watch.Start();

                    if (!onTimeUpdate())
                    {
                        yield break;
                    }

                    yield return new UnityEngine.WaitForSeconds(refreshTimeInClient);

                    watch.Stop();
                    refreshTimeDelta = (float)watch.Elapsed.TotalSeconds;
                    self.ServerTimestamp = self.ServerTimestamp.AddSeconds(refreshTimeDelta);

                    // Reset keeps each iteration's delta separate; without it, Elapsed would keep
                    // growing and earlier time would be added again.
                    watch.Reset();

                    // Update the time since the last server update
                    sinceLastUpdate += refreshTimeDelta;
                }

                sinceLastUpdate -= refreshTimeFromServer;

                // Update from the server because we don't have enough precision
                // with our local time to refresh the timer the next tick
                ClientSession.instance.OnMessage += self.OnMsgServerTime;
                // This request is not awaited: the loop keeps counting locally and the reply
                // updates the timestamp through OnMsgServerTime whenever it comes.
                ClientSession.instance.Send("QuestsNow");
            }
        }

        /// <summary>
        /// Gives the scroll position as fractions from 0 to 1, which Mathf.InverseLerp clamps. Y is
        /// measured from the top. Example: bounds from 0 to 1000 and a clip width of 400 give hw
        /// 200, so left is 200 and right is 800. An offset of 500 then yields x = 0.5.
        /// </summary>
        public static void GetDragAmount (this UIScrollView scroll, out float x, out float y) {
            UIPanel panel = scroll.GetComponent<UIPanel> ();

            Bounds b = scroll.bounds;
            // Content with zero width or height has no scroll range, so both outputs are 0.
            if (b.min.x == b.max.x || b.min.y == b.max.y) {
                x = 0;
                y = 0;
                return;
            }

            Vector4 region = panel.finalClipRegion;
            var hw = region.z * 0.5f;
            var hh = region.w * 0.5f;

            float left = b.min.x + hw;
            float right = b.max.x - hw;
            float bottom = b.min.y + hh;
            float top = b.max.y - hh;

            // Soft clipping widens the range by the softness on each side, so the ends are reached
            // only once the faded edge is also in view.
            if (panel.clipping == UIDrawCall.Clipping.SoftClip) {
                left -= panel.clipSoftness.x;
                right += panel.clipSoftness.x;
                bottom -= panel.clipSoftness.y;
                top += panel.clipSoftness.y;
            }

            Vector2 off = new Vector2 (panel.clipOffset.x + panel.baseClipRegion.x, panel.clipOffset.y + panel.baseClipRegion.y);
            x = Mathf.InverseLerp (left, right, off.x);
            y = Mathf.InverseLerp (top, bottom, off.y);
        }

        /// <summary>
        /// Second value from the last polar draw, stored unscaled. The next call applies its own
        /// stdDev and mean to it.
        /// </summary>
        private static float? spare_RandomNormal = null;
        /// <summary>
        /// Returns a normal sample scaled by stdDev and shifted by mean. Each polar draw produces
        /// two independent values: one is returned and the other serves the next call.
        /// </summary>
        public static float RandomNormal(float stdDev = 1, float mean = 0)
        {
            if (spare_RandomNormal.HasValue)
            {
                var ret = spare_RandomNormal.Value * stdDev + mean;
                spare_RandomNormal = null;
                return ret;
            }

            // Random normal using Marsaglia polar method (http://en.wikipedia.org/wiki/Marsaglia_polar_method)
            float u, v, s;
            // Rejection step: only points strictly inside the unit circle are kept, and s == 0 is
            // excluded because Log(0) is not finite.
            do
            {
                u = (UnityEngine.Random.value * 2) - 1;
                v = (UnityEngine.Random.value * 2) - 1;
                s = u * u + v * v;
            }
            while (s >= 1 || s == 0);

            var mul = UnityEngine.Mathf.Sqrt(-2.0f * UnityEngine.Mathf.Log(s) / s);
            spare_RandomNormal = v * mul;
            return u * mul * stdDev + mean;
        }

        /// <summary>
        /// Widens target's bounds relative to the panel, with offsetMin added to the minimum corner
        /// and offsetMax to the maximum. It then defers to NGUI's instance overload taking ref
        /// Bounds, which C# prefers over this extension method, so the call does not recurse.
        /// </summary>
        public static bool ConstrainTargetToBounds (this UIPanel self, UnityEngine.Transform target, bool immediate, UnityEngine.Vector3 offsetMin, UnityEngine.Vector3 offsetMax) {
            UnityEngine.Bounds b = NGUIMath.CalculateRelativeWidgetBounds (self.transform, target, true, true);
            b.min += offsetMin;
            b.max += offsetMax;
            return self.ConstrainTargetToBounds (target.transform, ref b, immediate);
        }
    }
}

namespace InGame.Utils {
    internal static class Utils {
        /// <summary>
        /// Picks a uniformly drawn element, or default(T) for an empty array. Next() is never
        /// negative, so the modulo always lands in 0..Length-1.
        /// </summary>
        public static T RandomDraw<T> (this T[] bucket, System.Random rand) {
            return (bucket.Length == 0 ? default (T) : bucket [rand.Next () % bucket.Length]);
        }

        /// <summary>
        /// Separate from UnityUtils' spare. It may hold a value drawn from a different
        /// System.Random than the one passed to the next call.
        /// </summary>
        private static float? spare_RandomNormal = null;
        public static float RandomNormal(System.Random random, float stdDev = 1, float mean = 0)
        {
            if (spare_RandomNormal.HasValue)
            {
                var ret = spare_RandomNormal.Value * stdDev + mean;
                spare_RandomNormal = null;
                return ret;
            }

            // Random normal using Marsaglia polar method (http://en.wikipedia.org/wiki/Marsaglia_polar_method)
            float u, v, s;
            do
            {
                u = (float)random.NextDouble() * 2 - 1;
                v = (float)random.NextDouble() * 2 - 1;
                s = u * u + v * v;
            }
            while (s >= 1 || s == 0);

            var mul = (float)Math.Sqrt(-2.0f * Math.Log(s) / s);
            spare_RandomNormal = v * mul;
            return u * mul * stdDev + mean;
        }
        public static float ClampMargin (float value, float margin)
        {
            // Keeps value within margin of zero.
            return Clamp(value, -margin, margin);
        }
        /// <summary>
        /// If inf exceeds sup, inf wins: Clamp(5, 3, 1) gives Min(5,1)=1, then Max(1,3)=3.
        /// </summary>
        public static float Clamp (float value, float inf, float sup)
        {
            return Math.Max(Math.Min(value, sup), inf);
        }
    }

    internal static class LinqEx {
        /// <summary>
        /// Builds a dictionary from key/value pairs; a duplicate key makes Add throw.
        /// </summary>
        public static Dictionary<K, V> ToDictionary<K, V> (this IEnumerable<KeyValuePair<K, V>> source) {
            Dictionary<K, V> result = new Dictionary<K, V> ();
            foreach (var kv in source) {
                result.Add (kv.Key, kv.Value);
            }
            return result;
        }

        /// <summary>
        /// Enumerates source once, sending each element to yes or no in its original order.
        /// </summary>
        public static void Split<TSource>(this IEnumerable<TSource> source, Predicate<TSource> pred, out List<TSource> yes, out List<TSource> no)
        {
            yes = new List<TSource>();
            no  = new List<TSource>();
            foreach (var elem in source) {
                (pred(elem) ? yes : no).Add(elem);
            }
        }

        /// <summary>
        /// Lazily yields source n times; n of zero or less yields nothing.
        /// </summary>
        public static IEnumerable<TSource> AsRepeatedEnumerable<TSource> (this TSource source, int n)
        {
            for (int i = 0; i < n; ++i) {
                yield return source;
            }
        }

        /// <summary>
        /// Wraps the index around the sequence length, so with 3 elements index 4 gives element 1.
        /// Source is enumerated twice. An empty source divides by zero, and a negative index leaves
        /// a negative remainder that ElementAt rejects.
        /// </summary>
        public static TSource ElementAtChecked<TSource>
            (this IEnumerable<TSource> source, int index)
        {
            return source.ElementAt(index % source.Count());
        }

        /// <summary>
        /// Returns the element with the smallest key under comparator; a later element replaces the
        /// current one only when it is strictly smaller. With keys 3,1,1 the second element wins.
        /// An empty source gives default.
        /// </summary>
        public static TSource Best<TSource, TIndex>
            (this IEnumerable<TSource> source, Func<TSource, TIndex> selector, Comparer<TIndex> comparator)
        {
            using (var it = source.GetEnumerator()) {
                if (it.MoveNext()) {
                    var result = it.Current;
                    var bestIndex = selector(it.Current);
                    while (it.MoveNext())
                    {
                        var index = selector(it.Current);
                        if (comparator.Compare(bestIndex, index) > 0)
                        {
                            bestIndex = index;
                            result = it.Current;
                        }
                    }

                    return result;
                }
                else return default(TSource);
            }
        }

        public static TSource Best<TSource, TIndex>
            (this IEnumerable<TSource> source, Func<TSource, TIndex> selector)
        {
            return source.Best(selector, Comparer<TIndex>.Default);
        }

        /// <summary>
        /// Lazily yields the matching elements first, then the rest, each group in source order.
        /// For 1,2,3,4 with an even test, the result is 2,4,1,3. Source is enumerated twice and
        /// selector runs twice per element.
        /// </summary>
        public static IEnumerable<TSource> Partition<TSource>
            (this IEnumerable<TSource> source, Func<TSource, bool> selector)
        {
            using (var it = source.GetEnumerator()) {
                while (it.MoveNext()) {
                    if (selector(it.Current)) yield return it.Current;
                }
            }

            using (var it = source.GetEnumerator()) {
                while (it.MoveNext()) {
                    if (!selector(it.Current)) yield return it.Current;
                }
            }
        }

        /// <summary>
        /// Returns every element tied for the smallest key, in source order; keys 2,1,3,1 give the
        /// second and fourth elements. An empty source gives a new empty list.
        /// </summary>
        public static List<TSource> BestMany<TSource, TIndex>
            (this IEnumerable<TSource> source, Func<TSource, TIndex> selector, Comparer<TIndex> comparator)
        {
            using (var it = source.GetEnumerator()) {
                if (it.MoveNext()) {
                    List<TSource> results       = new List<TSource>();
                    results.Add(it.Current);

                    TIndex bestIndex  = selector(it.Current);
                    while (it.MoveNext())
                    {
                        TIndex index = selector(it.Current);
                        // Only the sign of Compare counts, as comparers may return any value.
                        switch (Math.Sign(comparator.Compare(bestIndex, index)))
                        {
                        case  1 :
                            bestIndex = index;
                            results.Clear();
                            results.Add(it.Current);
                            break;
                        case  0 :
                            results.Add(it.Current);
                            break;
                        case -1 : // Not the best
                            break;
                        }
                    }

                    return results;
                }
                else return new List<TSource>();
            }
        }

        public static List<TSource> BestMany<TSource, TIndex>
            (this IEnumerable<TSource> source, Func<TSource, TIndex> selector)
        {
            return source.BestMany(selector, Comparer<TIndex>.Default);
        }

        public static TSource FirstInOrder<TSource, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.FirstInOrder(keySelector, Comparer<TKey>.Default, +1);
        }

        public static TSource LastInOrder<TSource, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return source.FirstInOrder(keySelector, Comparer<TKey>.Default, -1);
        }

        public static TSource FirstInOrder<TSource, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
        {
            return source.FirstInOrder(keySelector, keyComparer, +1);
        }

        public static TSource LastInOrder<TSource, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
        {
            return source.FirstInOrder(keySelector, keyComparer, -1);
        }

        /// <summary>
        /// With factor +1 this finds the minimum key, and with -1 the comparison flips to find the
        /// maximum. The strict &lt; keeps the earliest element on ties either way. An empty source
        /// returns default(TSource).
        /// </summary>
        private static TSource FirstInOrder<TSource, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, int factor)
        {
            TSource result = default(TSource);
            TKey    resKey = default(TKey);
            using (var it = source.GetEnumerator()) {
                if (it.MoveNext()) {
                    result = it.Current;
                    resKey = keySelector(result);
                }
                while (it.MoveNext()) {
                    var current = it.Current;
                    var curKey  = keySelector(current);
                    if (factor * keyComparer.Compare(curKey, resKey) < 0) {
                        result = current;
                        resKey = curKey;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lazily wraps one value as a one-element sequence.
        /// </summary>
        internal static IEnumerable<T> AsSingleElement<T> (this T source) {
            yield return source;
        }
    }
}
